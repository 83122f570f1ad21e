/*
 * Wraps an array of ProgramGroup objects in a read-only list of ProgramGroupViewModel, one per
 * group in array order, optionally handing each a Program selection predicate.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace Ralsanix.Common.SimuResource
{
    public class BaseViewModel
    {
        public BaseViewModel(ProgramGroup[] progGroups, Predicate<Program> childSelectionPredicate)
        {
            this.ProgramGroups = new ReadOnlyCollection<ProgramGroupViewModel>((from patient in progGroups select new ProgramGroupViewModel(patient, childSelectionPredicate)).ToList());
        }

        public BaseViewModel(ProgramGroup[] progGroups)
        {
            this.ProgramGroups = new ReadOnlyCollection<ProgramGroupViewModel>((from patient in progGroups select new ProgramGroupViewModel(patient)).ToList());
        }
        /// <summary>
        /// Set once in the constructor; the list cannot be added to.
        /// </summary>
        public ReadOnlyCollection<ProgramGroupViewModel> ProgramGroups { get; }
    }
    
}
