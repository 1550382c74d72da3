using System;

namespace Cydevel.Wpf.Properties
{
    /// <summary>
    /// Marks the method that raises <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
    /// for the property named by its caller, so code analysis knows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
