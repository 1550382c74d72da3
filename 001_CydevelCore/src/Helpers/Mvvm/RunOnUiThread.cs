/*
 * Callback type that receives an Action to be run on the UI thread.
 */
using System;

namespace Cydevel.Core.Helpers.Mvvm
{
    public delegate void RunOnUiThread(Action action);
}
