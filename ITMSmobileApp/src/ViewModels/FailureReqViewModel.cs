/*
 * Each time the page appears, fills VMListvalue with the level-2 obstacle codes whose
 * ParentsCodeDepth is 1, taken from the cached ITMS_R.ObstacleCodeList.
 */
using ITMSmobileApp.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITMSmobileApp.ViewModels
{
    internal class FailureReqViewModel : BaseViewModel
    {
        List<ITMS_ObstacleCode> _vmlistvalue;
        public List<ITMS_ObstacleCode> VMListvalue
        {
            get => _vmlistvalue;
            set
            {
                _vmlistvalue = value;
                OnPropertyChanged("VMListvalue");
            }
        }


        public FailureReqViewModel()
        {
        }

        protected override void CurrentPageOnAppearing(object osender, EventArgs eventArgs)
        {
            // The empty list is set first, so if the query below throws, the picker is bound to an
            // empty list.
            VMListvalue = new List<ITMS_ObstacleCode>();
            try
            {
                VMListvalue = ITMS_R.ObstacleCodeList.Where(m => m.CodeLevel == 2 && m.ParentsCodeDepth == 1).ToList();
            }
            catch (Exception)
            {
            }

        }
    }
}
