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
    /// Supplies the 1099-INT column names to the shared 1099 checks and adds no row rules of its
    /// own.
    /// </summary>
    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "int";}
		}
		
		override public string State {
			get {return "INT1 State";}
		}
		
		override public string StateId {
			get {return "INT1 StateID";}
		}
		
		override public bool HasSecondState {
			get {return true;}
		}
		
		override public string StateWithholding{
			get {return "INT1 State Withheld";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// The match is exact and case-sensitive, so lowercase codes are not treated as
			// checkable.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
	
	}


}
