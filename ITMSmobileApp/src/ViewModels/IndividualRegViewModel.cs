/*
 * View model with an empty page-appearing handler and constructor, adding nothing to
 * BaseViewModel.
 */
using System;

namespace ITMSmobileApp.ViewModels
{
    class IndividualRegViewModel : BaseViewModel
    {
        protected override async void CurrentPageOnAppearing(object osender, EventArgs eventArgs)
        {
           
        }

        public IndividualRegViewModel() : base()
        {

        }
    }
}
