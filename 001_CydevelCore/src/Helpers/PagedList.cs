/*
 * Presents a list of known length whose items are fetched lazily, page by page. Count comes from
 * an ICountProvider; indexing or enumerating creates light item handles, and only an awaited Get
 * on a handle asks the IPageProvider for the page holding that index and reads the item at its
 * offset in the page. Two decorators wrap a provider to cache pages: one keeps the last page, the
 * other keeps the pages before, at and after the current one and prefetches neighbours as the
 * reader moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Cydevel.Core.Helpers
{
    public sealed class PagedList<T> : IReadOnlyList<PagedList<T>.IPagedListItem>
    {
        public interface IPagedListItem
        {
            Task<T> Get();
        }

        public interface IPageProvider
        {
            /// <summary>
            /// Must return a page whose Skip..Skip+Take range includes index, with Data holding
            /// that item at index - Skip.
            /// </summary>
            Task<Page> GetPageWithItem(int index);
        }

        public class Page
        {
            /// <summary>
            /// Skip is the index of the first item and Take the number of indices the page covers.
            /// </summary>
            public Page(int skip, int take, List<T> data)
            {
                Skip = skip;
                Take = take;
                Data = data;
            }

            public int Skip { get; }
            public int Take { get; }
            public List<T> Data { get; }
        }

        public interface ICountProvider
        {
            int Count { get; }
        }

        /// <summary>
        /// Keeps the most recently fetched page and returns it again while requests stay inside its
        /// range.
        /// </summary>
        public sealed class OneCachedPageProviderDecorator : IPageProvider
        {
            private readonly IPageProvider _pageProvider;
            private readonly AsyncLock _lock = new AsyncLock();
            private Page _currentPage;

            public OneCachedPageProviderDecorator(IPageProvider pageProvider)
            {
                _pageProvider = pageProvider;
            }

            async public Task<Page> GetPageWithItem(int index)
            {
                // The lock is held across the inner fetch, so concurrent requests for one page
                // wait and then reuse it instead of fetching it twice.
                using (await _lock.LockAsync())
                {
                    if (_currentPage != null)
                    {
                        if (index >= _currentPage.Skip && index < _currentPage.Skip + _currentPage.Take)
                        {
                            return _currentPage;
                        }
                    }

                    var newPage = await _pageProvider.GetPageWithItem(index);
                    return _currentPage = newPage;
                }
            }
        }

        /// <summary>
        /// Keeps loaders for the previous, current and next page. Moving into a neighbour rotates
        /// the three and starts a loader for the page beyond, so a reader stepping forward or
        /// backward finds the page already fetched or in flight; a jump further away rebuilds all
        /// three.
        /// </summary>
        public sealed class ThreeCachedPageProviderDecorator : IPageProvider
        {
            private readonly IPageProvider _pageProvider;

            private PageLoader _currentPageLoader;
            private PageLoader _nextPageLoader;

            private PageLoader _prevPageLoader;


            private readonly AsyncLock _lock = new AsyncLock();

            private ThreeCachedPageProviderDecorator(IPageProvider pageProvider)
            {
                _pageProvider = pageProvider;
            }

            async public Task<Page> GetPageWithItem(int index)
            {
                // Requests run one at a time; a caller may wait here for a neighbour load started
                // earlier.
                using (await _lock.LockAsync())
                {
                    if (_currentPageLoader == null)
                    {
                        return await Init(index);
                    }

                    var currentPage = await _currentPageLoader.Get();
                    if (index >= currentPage.Skip && index < currentPage.Skip + currentPage.Take)
                    {
                        return currentPage;
                    }

                    // Before the current page: if the previous page holds the index, current
                    // becomes next and previous becomes current. With pages of 10 and current
                    // 10..19, a request for 5 hits previous 0..9, and the new previous loader asks
                    // for index -1 and so gets a null page.
                    if (index < currentPage.Skip)
                    {
                        var prevPage = await _prevPageLoader.Get();
                        if (index >= prevPage.Skip && index < prevPage.Skip + prevPage.Take)
                        {
                            _nextPageLoader = _currentPageLoader;
                            _currentPageLoader = _prevPageLoader;
                            _prevPageLoader = new PageLoader(_pageProvider, prevPage.Skip - 1);
                            _prevPageLoader.Start();
                            return prevPage;
                        }

                        return await Init(index);
                    }
                    else
                    {
                        // Mirror image: the old current becomes previous and a loader starts for
                        // the index just past the next page.
                        var nextPage = await _nextPageLoader.Get();
                        if (index >= nextPage.Skip && index < nextPage.Skip + nextPage.Take)
                        {
                            _prevPageLoader = _currentPageLoader;
                            _currentPageLoader = _nextPageLoader;
                            _nextPageLoader = new PageLoader(_pageProvider, nextPage.Skip + nextPage.Take);
                            _nextPageLoader.Start();
                            return nextPage;
                        }

                        return await Init(index);
                    }
                }
            }

            /// <summary>
            /// The current page is awaited before the neighbours are made, since their indices come
            /// from its Skip and Take; both neighbours then start loading without being awaited.
            /// </summary>
            async private Task<Page> Init(int index)
            {
                var currentPageLoader = new PageLoader(_pageProvider, index);
                var currentPage = await currentPageLoader.Get();

                _currentPageLoader = currentPageLoader;
                _prevPageLoader = new PageLoader(_pageProvider, currentPage.Skip - 1);
                _nextPageLoader = new PageLoader(_pageProvider, currentPage.Skip + currentPage.Take);
                _nextPageLoader.Start();
                _prevPageLoader.Start();

                return currentPage;
            }

            /// <summary>
            /// Wraps one page fetch in an AsyncLazy, so the provider is called at most once per
            /// loader, whether the fetch starts early through Start or on the first Get.
            /// </summary>
            private class PageLoader
            {
                private readonly AsyncLazy<Page> _page;

                public PageLoader(IPageProvider pageProvider, int index)
                {
                    // A negative index means there is no page before, so a null page is produced
                    // without calling the provider.
                    _page = index < 0
                        ? new AsyncLazy<Page>(() => Task.FromResult((Page) null))
                        : new AsyncLazy<Page>(() => pageProvider.GetPageWithItem(index));
                }

                async public Task<Page> Get()
                {
                    return await _page;
                }

                public void Start()
                {
                    _page.Start();
                }
            }
        }

        private sealed class PagedListItem : IPagedListItem
        {
            private readonly int _index;
            private readonly PagedList<T> _outer;

            public PagedListItem(PagedList<T> outer, int index)
            {
                _outer = outer;
                _index = index;
            }

            /// <summary>
            /// Each call goes through the provider, so caching comes only from a decorator around
            /// it.
            /// </summary>
            async public Task<T> Get()
            {
                var page = await _outer._pageProvider.GetPageWithItem(_index);

                return page.Data[_index - page.Skip];
            }
        }

        private readonly ICountProvider _countProvider;
        private readonly IPageProvider _pageProvider;

        public PagedList(IPageProvider pageProvider, ICountProvider countProvider)
        {
            _pageProvider = pageProvider;
            _countProvider = countProvider;
        }

        /// <summary>
        /// Count is read once when enumeration starts; the items are handles, so enumerating
        /// fetches nothing.
        /// </summary>
        public IEnumerator<IPagedListItem> GetEnumerator()
        {
            return Enumerable.Range(0, Count).Select(index => new PagedListItem(this, index)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _countProvider.Count;

        /// <summary>
        /// Not bounds-checked; every access makes a new handle.
        /// </summary>
        public IPagedListItem this[int index] => new PagedListItem(this, index);
    }
}
