// Stand-in for the Rg.Plugins.Popup NuGet package, which cannot be had here; written for this app
// (plain stand-in: a real stack of pushed popups that the host reads to show the top one).
namespace Rg.Plugins.Popup.Contracts
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Rg.Plugins.Popup.Pages;

    public interface IPopupNavigation
    {
        /// <summary>Pushed popups, bottom first; the last one is on top.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private sealed class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                if (stack.Contains(page))
                    return Task.FromException(new InvalidOperationException("The popup is already on the popup stack."));

                stack.Add(page);
                // As on a phone, the popup sits above the application: resources and styles resolve through it.
                if (page.Parent == null)
                    page.Parent = Application.Current;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (stack.Count == 0)
                    return Task.FromException(new IndexOutOfRangeException("There is no popup on the popup stack."));

                var page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                page.SendDisappearing();
                if (page.Parent == Application.Current)
                    page.Parent = null;
                return Task.CompletedTask;
            }
        }
    }
}
