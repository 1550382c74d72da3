/*
 * Holds the pages loaded so far for an endlessly scrolling list and loads more on demand.
 * LoadFirstPage replaces all pages and raises AllChanged; OnScrollNext appends the next page once
 * the view nears the end of the last page and raises PageAdded; LoadingStarted and LoadingEnded
 * bracket each load. A generation counter, bumped by every first load, lets results that arrive
 * after a newer first load be dropped, and failed loads leave the pages as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydevel.Core.Helpers
{
    public sealed class PagedAdapter<T>
    {
        /// <summary>
        /// One loaded page; LoadNext fetches the page after it.
        /// </summary>
        public class Page
        {
            public Page(IReadOnlyList<T> data, Func<Task<Page>> loadNext)
            {
                Data = data;
                LoadNext = loadNext;
            }

            public IReadOnlyList<T> Data { get; }
            public Func<Task<Page>> LoadNext { get; }
        }

        public sealed class PageAddedArgs
        {
            public PageAddedArgs(Page addedPage)
            {
                AddedPage = addedPage;
            }

            public Page AddedPage { get; }
        }

        private bool _loading;

        /// <summary>
        /// Incremented by each LoadFirstPage; a load compares its captured value with the current
        /// one after awaiting to learn whether it has gone stale.
        /// </summary>
        private int _generation;

        public bool Loading
        {
            get { return _loading; }
            // Events fire only on a real change, so setting the same value again raises nothing.
            private set
            {
                if (_loading == value) return;

                _loading = value;

                if (_loading)
                {
                    LoadingStarted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    LoadingEnded?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler LoadingStarted;

        public event EventHandler LoadingEnded;

        public event EventHandler<PageAddedArgs> PageAdded;

        public event EventHandler AllChanged;

        private readonly List<Page> _pages = new List<Page>();

        /// <summary>
        /// Summed over all pages on every call.
        /// </summary>
        public int Count => _pages.Sum(t => t.Data.Count);

        /// <summary>
        /// async void: the caller cannot await it and learns the outcome only through the events.
        /// </summary>
        public async void LoadFirstPage(Func<Task<Page>> loadFirstPage)
        {
            var generation = ++_generation;
            Loading = true;
            Page page;
            try
            {
                page = await loadFirstPage();
            }
            catch (Exception)
            {
                // A failed load keeps the current pages.
                if (generation == _generation) Loading = false;
                return;
            }

            // A newer first load has started meanwhile and supersedes this one.
            if (generation != _generation) return;

            // Only the latest first load reaches this point; a stale one leaves Loading alone,
            // because the newer load will reset it.
            _pages.Clear();
            _pages.Add(page);

            AllChanged?.Invoke(this, EventArgs.Empty);
            Loading = false;
        }

        public async void OnScrollNext(int lastVisiblePosition)
        {
            // Only one load runs at a time; scroll events during a load are ignored.
            if (Loading) return;

            // A position outside 0..Count-1 makes GetPage throw ArgumentOutOfRangeException.
            var page = GetPage(lastVisiblePosition);

            // Loads only when the items from the position to the end fit within the page holding
            // it: with two 20-item pages, position 25 leaves 15 and goes on, while position 5
            // leaves 35 and returns.
            if (Count - lastVisiblePosition > page.Data.Count) return;

            // Earlier pages have already loaded their next page.
            if (page != _pages[_pages.Count - 1]) return;

            // Captured, not incremented: a next-page load only needs to notice a first load that
            // started after it.
            var generation = _generation;
            Loading = true;

            Page newPage;
            try
            {
                // A null LoadNext, or one returning a null task, throws here and is handled like a
                // failed load, so nothing is added.
                newPage = await page.LoadNext();
            }
            catch (Exception)
            {
                // A failed load keeps the current pages.
                if (generation == _generation) Loading = false;
                return;
            }

            // A first load started meanwhile; this page belongs to the old data.
            if (generation != _generation) return;

            _pages.Add(newPage);

            PageAdded?.Invoke(this, new PageAddedArgs(newPage));

            Loading = false;
        }

        /// <summary>
        /// Finds the page covering a position across all pages by adding up page sizes; a negative
        /// position lands in the first page.
        /// </summary>
        private Page GetPage(int itemPosition)
        {
            var before = 0;
            foreach (var page in _pages)
            {
                if (itemPosition < before + page.Data.Count)
                {
                    return page;
                }

                before += page.Data.Count;
            }

            throw new ArgumentOutOfRangeException(nameof(itemPosition));
        }

        /// <summary>
        /// Same walk as GetPage, then indexes within the page: with pages of 20 and 20, position 25
        /// reads item 5 of the second page.
        /// </summary>
        public T GetItem(int itemPosition)
        {
            var before = 0;
            foreach (var page in _pages)
            {
                if (itemPosition < before + page.Data.Count)
                {
                    return page.Data[itemPosition - before];
                }

                before += page.Data.Count;
            }

            throw new ArgumentOutOfRangeException(nameof(itemPosition));
        }
    }
}
