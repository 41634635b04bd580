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
    /// Supplies the 1099-MISC column names to the shared 1099 checks, with a second state block
    /// enabled.
    /// </summary>
    public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "misc";}
		}
		
		override public string State {
			get {return "Misc1 State";}
		}
		
		override public string StateId {
			get {return "Misc1 State ID";}
		}
		
		override public bool HasSecondState {
			get {return true;}
		}
		
		override public string StateWithholding{
			get {return "Misc1 State WH";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// The comparison is ordinal and exact, so any other spelling of the code is not
			// checkable.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
	
	}


}
