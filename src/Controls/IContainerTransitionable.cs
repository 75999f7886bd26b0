/*
 * Contract for controls that expose a Transition event and an OnTransition method taking a source
 * object.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Caldafen.Bigbox.Controls
{
    public interface IContainerTransitionable
    {
        event EventHandler Transition;

        void OnTransition(Object source);
    }
}
