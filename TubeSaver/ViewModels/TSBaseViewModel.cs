/*
 * Gives each view model a new Guid when it is constructed; anyone can read it, but only this class
 * sets it.
 */
using GalaSoft.MvvmLight;
using System;

namespace TubeSaver.ViewModels
{
    public class TSBaseViewModel : ViewModelBase
    {
        public Guid ID { get; private set; }

        public TSBaseViewModel()
        {
            ID = Guid.NewGuid();
        }
    }
}
