/*
 * Contract for keyed view navigation: views are registered under string keys, and NavigateTo, Back
 * and Forward each return the resulting ContentControl.
 */
using System;
using System.Windows.Controls;
using QuameLix.Models;

namespace QuameLix.Infrastructure.Navigation
{
    public interface INavigationService
    {
        event EventHandler<String> ViewRequested;

        void RegisterView(String key, ContentControl view);

        ContentControl NavigateTo(String key);
        ContentControl Back();
        ContentControl Forward();
        ContentControl CurrentView { get; }
    }
}
