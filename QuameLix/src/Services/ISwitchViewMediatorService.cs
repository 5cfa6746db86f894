/*
 * Contract that registers and unregisters commands and requests a switch to a view by name.
 */
using System;
using System.Windows.Input;

namespace QuameLix.Services
{
    public interface ISwitchViewMediatorService
    {
        void Register(ICommand command);
        void Unregister(ICommand command);
        void ChangeTo(String viewName);
    }
}
