/*
 * Contract for dialog view models that expose a Close method and a Closed event.
 */
using System;

namespace QuameLix.Infrastructure.Wpf
{
    public interface IDialogViewModel
    {
        event EventHandler Closed;

        void Close();
    }
}
