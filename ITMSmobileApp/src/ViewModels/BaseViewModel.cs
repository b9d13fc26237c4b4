/*
 * Base view model: it raises PropertyChanged for bindings and offers an IsBusy flag, and a page
 * passes itself to Initialize so that the model's CurrentPageOnAppearing override runs whenever
 * that page appears.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                // Raised on every set, even when the value does not change.
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Hooks the page's Appearing event, so CurrentPageOnAppearing runs each time the page shows.
        /// </summary>
        public void Initialize(Page page)
        {
            page.Appearing += CurrentPageOnAppearing;
        }

        /// <summary>
        /// Empty here, so a model that does not override it does nothing when its page appears.
        /// </summary>
        protected virtual void CurrentPageOnAppearing(object sender, EventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
