/*
 * Specializes Ten99SupplementaryValidator for type "1098" with fixed overrides: State is "1098
 * State", RecptAddressString is "RecptAddress", StateId is empty and HasSecondState is false.
 * IsCheckableState accepts only WI and VT.
 */
using System;
using Bratalin.Validator.Diagnostics;
using Bratalin.Validator.Execution;
using Bratalin.Validator.General;
using Bratalin.Validator.Schemas;
using Bratalin.Validator.Signing;
using Bratalin.Validator.Supplemental.FY2025;
using Bratalin.Validator.TransportProviders;
using Bratalin.Validator.Supplemental.FY2024;
namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten991098SupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "1098";}
		}
		
		override public string State {
			get {return "1098 State";}
		}
		
		override public string StateId {
			get {return "";}
		}
		
		override public bool HasSecondState {
			get {return false;}
		}
		
		override public string RecptAddressString{
			get {return "RecptAddress";}
		}
		
		override public string StateWithholding{
			get {return "10981 State Withheld";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// The == test is ordinal and case-sensitive, so "wi", " WI" or a null state all return
			// false.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
	}  
}
