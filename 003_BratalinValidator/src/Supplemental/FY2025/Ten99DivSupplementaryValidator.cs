using System;
using System.Xml;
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
    /// Supplies the 1099-DIV column names to the shared 1099 checks, and adds one box comparison on
    /// top of the base row validation.
    /// </summary>
    public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "div";}
		}
		
		override public string State {
			get {return "DIV1 State";}
		}
		
		override public string StateId {
			get {return "DIV1 StateID";}
		}
		
		override public bool HasSecondState {
			get {return true;}
		}
		
		override public string StateWithholding{
			get {return "DIV1 State Withheld";}
		}

		/// <summary>
		/// Make sure that row is valid
		/// </summary>
		/// <param name="row">Row to validate</param>
		/// <param name="header">Header document for transport</param>
		/// <param name="ret">Result of execution</param>
		override protected string ValidateRow(FormRow row, XmlDocument header,ref ExecutionResult ret){
			// The base checks run first and return the recipient SSN, which is used to key every
			// error added below.
			String ssn=base.ValidateRow(row,header,ref ret);
			String prefix = row["RecptName1"]?.Value+": "+ssn;
			
			
			// Box 1a must not be below Box 1b, so a row with 100 total and 120 qualified is
			// flagged, while 100 and 100 passes.
			CompareDecimals(row,"Div Total Dividends","Div Qualified Dividends",">=",ssn,false,ref ret,prefix+" has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");
	
			
			return ssn;
		
		}
		
		
		
		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// Only these two exact uppercase codes count as checkable; "wi" or " WI" return false.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
		
	}


}
