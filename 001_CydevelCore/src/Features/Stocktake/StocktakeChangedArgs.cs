/*
 * Kinds of stocktake change sent with StocktakeChanged: finished, started, cancelled, saved and
 * item changed. None carries data, so a subscriber can only tell them apart by testing the
 * instance's type. The current stocktake view models refresh their title for every kind alike.
 */
using System;

namespace Cydevel.Core.Features.Stocktake
{
    public abstract class StocktakeChangedArgs : EventArgs
    {
        protected StocktakeChangedArgs()
        {
        }

        public sealed class Finished : StocktakeChangedArgs
        {
            public Finished()
            {
            }
        }

        public sealed class Started : StocktakeChangedArgs
        {
            public Started()
            {
            }
        }

        public sealed class Cancelled : StocktakeChangedArgs
        {
            public Cancelled()
            {
            }
        }

        public sealed class Saved : StocktakeChangedArgs
        {
            public Saved()
            {
            }
        }

        public sealed class ItemChanged : StocktakeChangedArgs
        {
            public ItemChanged()
            {
            }
        }
    }
}
