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
    /// Supplies the 1099-K column names; note the state id column is spelled "K1 State ID", with a
    /// space.
    /// </summary>
    public class Ten99KSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "k";}
		}
		
		override public string State {
			get {return "K1 State";}
		}
		
		override public string StateId {
			get {return "K1 State ID";}
		}
		
		override public bool HasSecondState {
			get {return true;}
		}
		
		override public string StateWithholding{
			get {return "K1 State WH";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// Only uppercase "WI" and "VT" return true; every other value, including null, returns
			// false.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
	
	}


}
