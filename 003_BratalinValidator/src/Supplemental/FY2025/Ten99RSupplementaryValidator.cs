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
    /// Supplies the 1099-R column names; the id and withholding columns put the digit at the end
    /// ("R StateID1").
    /// </summary>
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator{
		override public string Type {
			get {return "r";}
		}
		
		override public string State {
			get {return "R1 State";}
		}
		
		override public string StateId {
			get {return "R StateID1";}
		}
		
		override public bool HasSecondState {
			get {return true;}
		}
		
		override public string StateWithholding{
			get {return "R State Withheld1";}
		}

		/// <summary>
		/// Determines if a state is check-able
		/// </summary>
		/// <param name="state">A two character state abbreviation</param>
		/// <returns>True if the state is Wisconsin or Vermont</returns>
		override protected bool IsCheckableState(string state){
			// Only the uppercase codes "WI" and "VT" return true.
			if(state=="WI" || state=="VT"){
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// Make sure that row is valid
		/// </summary>
		/// <param name="row">Row to validate</param>
		/// <param name="header">Header document for transport</param>
		/// <param name="ret">Result of execution</param>
		override protected string ValidateRow(FormRow row, XmlDocument header,ref ExecutionResult ret){
			// The base validation runs first and returns the SSN that keys every error added
			// below.
			String ssn=base.ValidateRow(row,header,ref ret);
			String prefix = row["RecptName1"]?.Value+": "+ssn;
			
			
		    
			// Box 1 must be at least Box 2a: gross 500 with taxable 600 is flagged, while 600 with
			// 600 passes.
			CompareDecimals(row,"R Gross Distribution","R Taxable Amount",">=",ssn,false,ref ret,prefix+" has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
			
			//	  The Taxable Amt must be greater than Federal tax withheld
			  
			CompareDecimals(row,"R Taxable Amount","R Federal Withheld",">",ssn,true,ref ret,"");
			// The withholding comparison above uses the strict ">" operator and the true flag, so
			// it differs from the Box 1 check in both strictness and mode.
			return ssn;
		}
		}


}
