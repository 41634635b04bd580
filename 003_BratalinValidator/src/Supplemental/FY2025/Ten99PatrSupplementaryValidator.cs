using System;
using Bratalin.Validator.Diagnostics;
using Bratalin.Validator.Execution;
using Bratalin.Validator.General;
using Bratalin.Validator.Interfaces;
using Bratalin.Validator.Schemas;
using Bratalin.Validator.Signing;
using Bratalin.Validator.Supplemental.FY2025;
using Bratalin.Validator.TransportProviders;
namespace Bratalin.Validator.Supplemental.FY2025 {
    /// <summary>
    /// Supplies the 1099-PATR column names; there is no second state block, so only the first state
    /// is read.
    /// </summary>
    public class Ten99PatrSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "patr";}
		}
		
		override public string State {
			get {return "PATR D State";}
		}
		
		override public string StateId {
			get {return "PATR StateID";}
		}
		
		override public bool HasSecondState {
			get {return false;}
		}
		
		override public string StateWithholding{
			get {return "PATR State Withheld";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// The comparison is exact and case-sensitive; every other code returns false.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
    }


}
