/*
 * Mirrors a property of another WPF object into its own Value through a one-way binding. Whenever
 * the bound value changes, it raises PropertyChanged with the old and new values, so code can
 * watch a property that has no change event of its own.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Caldafen.Bigbox.Utils.Fu;

/// <summary>
/// Watches a target dependency object property value.
/// </summary>
/// <typeparam name="T"></typeparam>
internal class DependencyPropertyWatcher<T> : DependencyObject , IDisposable
{
    /// <summary>
    /// Each closed generic type registers this property with itself as owner, so the same "Value"
    /// name does not clash across different T.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            "Value", 
            typeof(T), 
            typeof(DependencyPropertyWatcher<T>), 
            new PropertyMetadata(OnValuePropertyChanged));

    private readonly DependencyObject _target;

    public DependencyPropertyWatcher(DependencyObject target, string propertyPath)
    {
        _target = target;
        var binding = new Binding { Source = target, Path = new PropertyPath(propertyPath), Mode = BindingMode.OneWay };
        BindingOperations.SetBinding(this, ValueProperty, binding);
    }

    public event DependencyPropertyChangedEventHandler PropertyChanged;
    
    public static void OnValuePropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        var t = (DependencyPropertyWatcher<T>)sender;
        t.PropertyChanged?.Invoke(t, args);
    }

    public DependencyObject Target { get { return _target; } }

    public T Value { get { return (T)GetValue(ValueProperty); } }

    public void Dispose()
    {
        // Clearing the local value removes the binding, after which no more changes are reported.
        ClearValue(ValueProperty);
    }
}
