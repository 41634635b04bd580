/*
 * Specializes Ten99SupplementaryValidator for type "s" with fixed overrides: State is "1099S
 * State", RecptAddressString is "RecptAddress1", StateId is empty and HasSecondState is false.
 * IsCheckableState narrows the states to WI and VT.
 */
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
    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "s";}
		}
		
		override public string State {
			get {return "1099S State";}
		}
		
		override public string StateId {
			get {return "";}
		}
		
		override public bool HasSecondState {
			get {return false;}
		}
		
		override public string RecptAddressString{
			get {return "RecptAddress1";}
		}
		
		override public string StateWithholding{
			get {return "S1 State Withheld";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// Matching is exact and case-sensitive, so "VT" returns true while "vt", "VT " or a
			// null state returns false.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
    }


}
