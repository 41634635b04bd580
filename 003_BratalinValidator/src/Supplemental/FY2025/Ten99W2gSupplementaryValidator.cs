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
    /// Supplies the W-2G column names; only one state block is read.
    /// </summary>
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "w2g";}
		}
		
		override public string State {
			get {return "G State";}
		}
		
		override public string StateId {
			get {return "G StateID";}
		}
		
		override public bool HasSecondState {
			get {return false;}
		}
		
		override public string StateWithholding{
			get {return "G State Withheld";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// The comparison is exact and case-sensitive; anything else returns false.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
    
    }


}
