/*
 * Validates a transport's W-2_SSA rows, grouped per employee SSN, and checks their totals against
 * the W-3_SSA form. Run loads the transport and lets _coolateW2s turn the rows into W2 objects. It
 * then checks company fields and the EIN once, on the first W2, and runs field and amount checks
 * on each W2. Last, it compares summed amounts with W-3 values. Every check adds its findings to
 * the one ExecutionResult that Run creates and returns, passed down by ref. ShouldUseProvider
 * gates the class on the transport holding a w-2_ssa form.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.Diagnostics;
using Bratalin.Validator.Execution;
using Bratalin.Validator.General;
using Bratalin.Validator.Interfaces;
using Bratalin.Validator.Schemas;
using Bratalin.Validator.Signing;
using Bratalin.Validator.Supplemental.FY2025;
using Bratalin.Validator.TransportProviders;
using System.Linq;
using System.Globalization;
namespace Bratalin.Validator.Supplemental.FY2025 {
    public class W2SupplementaryValidator : SupplementaryValidator
    {
        /// <summary>
        /// Inside this class these nested delegate types take precedence over System.Action and
        /// System.Func, so the new Action&lt;...&gt; and Func&lt;...&gt; expressions below build
        /// them.
        /// </summary>
        public delegate void Action<T,T2>(T t,T2 t2);
        public delegate void Action<T,T2,T3>(T t,T2 t2,T3 t3);
        public delegate R Func<T,out R>(T t);

        public override Bratalin.Validator.Execution.ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            ExecutionResult ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;
            
            
            /***get forms out of the transport.***/
            Bratalin.Validator.TransportProviders.Transport transport = trans.Load();
            Bratalin.Validator.TransportProviders.Form[] forms= transport.Forms;
            
            /***Compile w-2 information from w-2_ssa.xml into a list of W2 objects.***/
            List<W2> w2s =_coolateW2s(forms,ref ret);
            bool calledComp=false;
            
             // When no rows produce a W2 this loop is skipped, so no company checks run, yet the
             // cross-form totals below still run.
             foreach(var w2 in w2s)
             {
				if(!calledComp)//only gets called once
				{
					// Every W2 built after the header row shares one company dictionary, so
					// checking the first W2 stands for them.
					ValidateCompanyDataRequiredFieldsNotEmpty(w2,ref ret);
					ValidateCompanyEinMatches(w2,transport.Ein,ref ret);
					calledComp=true;
				}
				

				ValidateWagesGreaterThanWithheld(w2,ref ret);
				
				ValidateEmployeeDataRequiredFieldsNotEmpty(w2,ref ret);
				ValidateEmployeeConditionalRules(w2,ref ret);
			}
			
			 
			
			
			ValidateCrossFormRules(w2s,forms,ref ret);
			
			return ret;
			
		}
		
		/***
		*Where the magic happens for cross form rules.
		***/
		private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
		{
			// An anonymous method cannot capture a ref parameter, so the result is copied into a
			// local that the delegate uses.
			var exe=ret;
			
			var _getNum=new Func<string,decimal?>(
				delegate(string str){
					// Null, empty or all-whitespace text gives null, which the callers treat as 0.
					// Other text is parsed in currency style, so "$1,250.00" becomes 1250.00, and
					// unparseable text throws FormatException.
					return (str!=null && !string.IsNullOrEmpty((str??"").Trim()))?decimal.Parse(str,System.Globalization.NumberStyles.Currency):(decimal?)null;
				}
			);
			
			var compareTotals=new Action<string,string>(
					delegate (string summer,string compare){
						// Sums one amount over all W2s. The four state and local names add every
						// box in each W2's States or Locals; any other name reads that column from
						// W2.Values. Example: two W2s with Federal Wages "1,000" and "$500" total
						// 1500.
						decimal total=0;
						foreach (var w2 in w2s)//for each w2
						{
							/***Handle top level stuff.***/
							if(summer=="State Wages")
							{
								decimal stotal=0;
								foreach(StateBox box2 in w2.States)
								{
									stotal+=(_getNum(box2.StateWages)??0);
								}
								total+=stotal;
							}
							else if(summer=="State Withheld")
							{
							
								decimal stotal=0;
								foreach(StateBox box2 in w2.States)
								{
									stotal+=(_getNum(box2.StateWithheld)??0);
								}
								total+=stotal;
							}
							else if(summer=="Local Wages")
							{
								decimal ltotal=0;
								foreach(LocalBox box2 in w2.Locals)
								{
									ltotal+=(_getNum(box2.LocalWages)??0);
								}
								total+=ltotal;
							}
							else if(summer=="Local Withheld")
							{
								decimal ltotal=0;
								foreach(LocalBox box2 in w2.Locals)
								{
									ltotal+=(_getNum(box2.LocalWithheld)??0);
								}
								total+=ltotal;
							}
							else
							{
								total+=(_getNum(w2.Values[summer])??0);
							}
							
						}//end for each w2 
						
			
						
						Form w3=null;
						// The lookup takes the first form named w-3_ssa, ignoring case. A missing or
						// empty one is reported once before these comparisons run.
						foreach(Form f in forms)
						{
							if(f.Name.Equals("w-3_ssa",StringComparison.InvariantCultureIgnoreCase))
							{
								w3=f;
								break;
							}
						}
						
						// Only the first W-3 row is compared. Decimal equality ignores trailing
						// zeros, so a W-3 value of "1500.00" matches a total of 1500 and raises no
						// error.
						decimal w3Value=(_getNum(w3.Rows[0][compare].Value)??0);
						
						if(w3Value!=total)
						{
							// The detail puts the W-2 total first, e.g. "1500 != 1400" when the
							// W-3 shows 1400.
							ValidationHelper.AddError(ref exe,total+" != "+w3Value,"ERRORMESSAGE",compare+" from W-3_SSA.xml must equal total of all "+summer+" on W-2_SSA.xml","",-1,true);
						}
					return;
					}
			);
			if(!ValidationHelper.VerifyW3IsPresent(ref ret,forms)) return;
			// Each call names the W-2 sum and then the W-3 column to compare; in every call here
			// the two names are identical.
			compareTotals("Federal Wages","Federal Wages");
			compareTotals("SS Wages","SS Wages");
			compareTotals("Medi Wages","Medi Wages");
			compareTotals("Federal Withheld","Federal Withheld");
			compareTotals("SS Withheld","SS Withheld");
			compareTotals("SS Tips","SS Tips");
			compareTotals("Dependent Care Benefits","Dependent Care Benefits");
			compareTotals("Nonqualified Plans","Nonqualified Plans");
			compareTotals("State Wages","State Wages");
			compareTotals("State Withheld","State Withheld");
			compareTotals("Local Wages","Local Wages");
			compareTotals("Local Withheld","Local Withheld");
			compareTotals("Medi Withheld","Medi Withheld");
			
		}
		
		
		/***
		*Company data checks could change if this were made an element form.
		***/
		private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2,ref Bratalin.Validator.Execution.ExecutionResult exe)
		{
			var result=exe;
			// Each required company column that ValidationHelper.Empty reports as empty adds one
			// error with a readable label, e.g. a blank "ccity" gives "Company City cannot be
			// blank."
			var verifyNotEmpty=new Action<string,string>(
				delegate(string field,string properField)
				{
					if(ValidationHelper.Empty(w2.CompanyValues,field))
						{
						ValidationHelper.AddError(ref result, String.Empty ,"Company "+properField+" cannot be blank." ,field+" Required field",w2.Ssn,w2.EmpIndex,false);
					}
					return;
				}
			);
			
			verifyNotEmpty("ein","EIN (Employer Identification Number)");
			verifyNotEmpty("cname","Name");
			verifyNotEmpty("caddress1","Address");
			verifyNotEmpty("ccity","City");
			verifyNotEmpty("cstate","State");
			verifyNotEmpty("czip[xxxxx00000]","Zip Code");
		
			
		}
		/********/
		private void ValidateCompanyEinMatches(W2 w2,string rein,ref Bratalin.Validator.Execution.ExecutionResult exe)
		{
			// Without a transport EIN there is nothing to compare against.
			if(rein==null){
				return;
			}
		
		// Dashes are stripped from both EINs before comparing, so "12-3456789" and "123456789"
		// count as equal. Any other difference, including spaces, is a mismatch.
		var realEin=rein.Replace("-","");
			
			// Without an EIN column the blank EIN is already reported, so there is nothing to compare.
			if(!w2.CompanyValues.ContainsKey("EIN")){
				return;
			}
			var w2Ein=w2.CompanyValues["EIN"].Replace("-","");
			if(realEin!=w2Ein)
				{
					ValidationHelper.AddError(ref exe,"RealEIN="+realEin+" W2Ein="+w2Ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.",w2.Ssn,0,false);
				}
			return;
		}
		
		private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2,ref Bratalin.Validator.Execution.ExecutionResult exe)
		{
		var result=exe;
		var verifyNotEmpty=new Action<string,string,string>(
				delegate(string field,string properField,string badness)
				{
					if(ValidationHelper.Empty(w2.Values,field))
					{
					
						
		
					
						// The message names the employee by first name, adds the last name when
						// present and appends the SSN after a colon only when there is one, e.g.
						// "Employee <first> <last>: <SSN> has a blank City".
						var name=w2.Values["ENameF"];
						if(!string.IsNullOrEmpty(w2.Values["ENameL"]))
							name+=" "+w2.Values["ENameL"];
						var appendMe="";
						if(!string.IsNullOrEmpty(w2.Values["SSN"]))
							appendMe=": "+w2.Values["SSN"];
						
						ValidationHelper.AddError(ref result, String.Empty,"Employee "+name+appendMe+" has "+badness+" "+properField,field+" Required field",w2.Ssn,w2.EmpIndex,false);
					}
					return;
				}
			);
		
			
			verifyNotEmpty("ssn","SSN","a blank");
			
			verifyNotEmpty("enamef","First Name","a blank");
			
			verifyNotEmpty("enamel","Last Name","a blank");
			
			verifyNotEmpty("eaddress1","Address","a blank");
			
			verifyNotEmpty("ecity","City","a blank");
			
			  var name=w2.Values["ENameF"];
						if(!string.IsNullOrEmpty(w2.Values["ENameL"]))
							name+=" "+w2.Values["ENameL"];
							
			// A SSN equal to this literal pattern gets its own blank-SSN error, with the pattern
			// itself as the detail.
			if(w2.Values["SSN"]=="###-##-####")
			{
			ValidationHelper.AddError(ref result, w2.Values["SSN"],"Employee "+name+" has a blank SSN","SSN Required field",w2.Ssn,w2.EmpIndex,false);
			}
			
			
		}
		
		private void ValidateWagesGreaterThanWithheld(W2 w2,ref Bratalin.Validator.Execution.ExecutionResult exe)
		{
			// Each pair maps a wage column to its withholding column, and both must be non-empty
			// before either is parsed.
			var pairs=new Dictionary<string,string>();
			pairs.Add("federal wages","federal withheld");
			pairs.Add("ss wages","ss withheld");
			pairs.Add("medi wages","medi withheld");
		   decimal a=0;
		   decimal b=0;
		   
			foreach(var match in pairs)
			{
				if(!ValidationHelper.Empty(w2.Values,match.Key) && !ValidationHelper.Empty(w2.Values,match.Value))
				{
				  a=0;
				  b=0;
					 // decimal.Parse takes the currency style of the cross-form sum, so "$1,234.50"
					 // reads as 1234.50.
					 a= decimal.Parse(w2.Values[match.Key],NumberStyles.Currency);
					 b= decimal.Parse(w2.Values[match.Value],NumberStyles.Currency);
					// A pair of zeros is skipped. Otherwise withholding equal to or above the
					// wages is an error, so 100/100 and 0/5 both fail while 100/20 passes.
					if(!(a==0 && b==0))
					{
					if(a<=b)
						{
					
					
					ValidationHelper.AddError(ref exe,b.ToString()+">="+a.ToString(),"ERRORMESSAGE",match.Value+" > "+match.Key,w2.Ssn,w2.EmpIndex,true);
					}	}
				}
				
			}
			// State pairs follow the same rule: both values must be non-blank, a 0/0 pair is
			// skipped, and wages must be strictly greater than withheld.
			foreach(var match in w2.States)
			{
			    a=0;
				b=0;
				if(!string.IsNullOrWhiteSpace(match.StateWages) && !string.IsNullOrWhiteSpace(match.StateWithheld))
				{
					
					 a= decimal.Parse(match.StateWages,NumberStyles.Currency);
					 b= decimal.Parse(match.StateWithheld,NumberStyles.Currency);
					if(!(a==0 && b==0))
					{
					if(a<=b)
						{
					
					
					ValidationHelper.AddError(ref exe,a.ToString()+" <= "+b.ToString()+ match.State,"ERRORMESSAGE","State wages > state withholding",w2.Ssn,w2.EmpIndex,true);
					}	}
				}
				
			}
		
		}
		
		
		
		
		
		
		
		
		/***
		Note that much of this validation is that the forge needs checking/strict.
		***/
		private void ValidateEmployeeConditionalRules(W2 w2,ref Bratalin.Validator.Execution.ExecutionResult ret)
		{
			var name=w2.Values["ENameF"]+" "+w2.Values["ENameL"]+": "+w2.Values["SSN"];
			
			
			
			if(ValidationHelper.Empty(w2.Values,"EState") && ValidationHelper.Empty(w2.Values,"ECountry"))
			{
				
				ValidationHelper.AddError(ref ret, string.Empty,"Employee "+name+" address has invalid State.","EState unless ECountry has a value",w2.Ssn,w2.EmpIndex,false);
			}
			ValidationHelper.VerifyFieldIsValidZip(ref ret,w2.Values,"EZip*[xxxxx00000]","EZip*[000000xxxx]",w2.Ssn,name,w2.EmpIndex);
			ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret,w2.ExtendedValues,w2.Ssn,w2.EmpIndex);
			
			foreach(var stateBox in w2.States)
			{
				// Boxes whose State is IN, in any case, skip all three checks below. Any other
				// non-empty state must be a valid state and needs both a StateId and StateWages.
				if(!string.IsNullOrEmpty(stateBox.State) && !stateBox.State.Equals("in",StringComparison.InvariantCultureIgnoreCase))
				{
					ValidationHelper.VerifyFieldIsValidState(ref ret,"state",stateBox.State,w2.Ssn,w2.EmpIndex);
					if(string.IsNullOrEmpty(stateBox.StateId))
						ValidationHelper.AddError(ref ret,"State="+stateBox.State,"ERRORMESSAGE","StateID must have a value if State has a value ",w2.Ssn,w2.EmpIndex,true);
					if(string.IsNullOrEmpty(stateBox.StateWages))
						ValidationHelper.AddError(ref ret,"State="+stateBox.State,"ERRORMESSAGE","StateWages must have a value if State has a value ",w2.Ssn,w2.EmpIndex,true);
					
				}
			}
			
			foreach(var localBox in w2.Locals)
			{
				// A local box that has a Local name needs LocalWages; LocalWithheld is not
				// required here.
				if(!string.IsNullOrEmpty(localBox.Local))
				{
					if(string.IsNullOrEmpty(localBox.LocalWages))
						ValidationHelper.AddError(ref ret,"Local="+localBox.Local,"ERRORMESSAGE","LocalWages must have a value if Local has a value ",w2.Ssn,w2.EmpIndex,true);
				}
			}
		}
		/*deemed not necessary by forge team.
		***/
		private void ValidateLocalForIndiana(W2 w2,ref Bratalin.Validator.Execution.ExecutionResult ret)
		{
                string[] items = {"01ADMS","02ALLE","03BART","04BENT","05BLKF","06BOON","07BRWN","08CARR","09CASS","10CLRK","11CLAY","12CLIN","13CRWF","14DAVI","15DEAR","16DECA","17DEKA","18DELA","19DUBO","20ELKH","21FAYE","22FLYD","23FOUN","24FRNK","25FULT","26GIBS","27GRNT","28GREE","29HAMI","30HANC","31HARR","32HEND","33HENR","34HOWR","35HUNT","36JACK","37JASP","38JAY","39JEFF","40JENN","41JOHN","42KNOX","43KOSC","44LAGR","45LAKE","46LAPO","47LAWR","48MADI","49MARI","50MARS","51MART","52MIAM","53MONR","54MONT","55MORG","56NEWT","57NOBL","58OHIO","59ORAN","60OWEN","61PARK","62PERR","63PIKE","64PORT","65POSE","66PULA","67PUTN","68RAND","69RIPL","70RUSH","71STJO","72SCOT","73SHEL","74SPEN","75STAR","76STEU","77SULL","78SWIT","79TIPP","80TIPT","81UNIO","82VAND","83VERM","84VIGO","85WABA","86WARR","87WARR","88WASH","89WAYN","90WELL","91WHIT","92WHTL","02ALIC"};
				
				
			
				var locals=w2.Locals;
				if(w2.States.Count==0)
				{
					return;
				}
				
				
				if(w2.States.Any(x=>x.State.Equals("IN",StringComparison.CurrentCultureIgnoreCase)))
				{
					if(!locals.Any(x=>items.Contains(x.Local,StringComparer.CurrentCultureIgnoreCase)))
					{
						ValidationHelper.AddError(ref ret, "SSN="+w2.Ssn,
                            "Incorrect or missing locality for state with SSN "+w2.Ssn,
                            "If E1State* = IN, E1Local* must have one of the IN County names (seelist)",
                            w2.Ssn, w2.EmpIndex, false);
					}
					
				}
		}
		
		private List<W2> _coolateW2s(Form[] forms,ref ExecutionResult exe)
		{
			// SSN and W2 pairs are kept in creation order, which follows the SSN ordering of the
			// query, and only the W2s are returned.
			var ret=new List<KeyValuePair<string,W2>>();
			
			W2 last=null;//most recently seen w-2
			var lastIndex=0; //for zero checking.
		   
			// Rows from every form named W-2_SSA, in any case, are merged and sorted by SSN text;
			// rows without an SSN cell sort under the empty string.
			var ordered=from x in forms where x.Name!=null && x.Name.Equals("W-2_SSA",StringComparison.InvariantCultureIgnoreCase) from y in x.Rows where y!=null 
			orderby (y.HasCell("SSN")?y["SSN"].Value:"") 
			select y;
			Dictionary<string,string> companyValues=null;
			foreach(var row in ordered)
			{
				if(row==null)
				{
					continue;
				}
				
				//get our W2 and match it to the one currently parsed if neccessary.
				
				/***a little bit of parsing to get where we need to be.
				*Always seen first in our list.***/
				if(row.Id==0)//should always be the header.
				{
					
					// Only the first row with Id 0 fills the company dictionary. Cells are read
					// from 1 through Length, and a repeated column name makes Add throw.
					if(companyValues==null)
					{
						companyValues=new Dictionary<string,string>(StringComparer.CurrentCultureIgnoreCase);
						for(int x=1;x<=row.Length;x++)
						{
							var formCell=row[x];
							companyValues.Add(formCell.ColumnName,formCell.Value);
						}
					}
				}
				else 
				{
					// A row that lacks an SSN cell, or has an empty one, is reported by employee
					// name and dropped before any W2 is built.
					if(!row.HasCell("SSN")){
						ValidationHelper.AddError(ref exe,"",String.Format("{0} {1} has a blank Social Security Number",row["ENameF"].Value,row["ENameL"].Value),"Required SSN","",row.Id,false);
						continue;
					}
					var ssn=row["SSN"].Value;
					if(string.IsNullOrEmpty(ssn))
					{
						ValidationHelper.AddError(ref exe,"",
                            String.Format("{0} {1} has a blank Social Security Number",
                                row["ENameF"].Value,row["ENameL"].Value),"Required SSN",
                            "",row.Id,false);
						continue;
					}
				
					W2 w2=null;//our current w2 gets placed here if applicable
					if(last!=null && last.Equals(ssn))
					{
						w2=last;
					}
					var newW2=false;//determines if we get added to final output or not
					// A W2 taken from last is reused for a row whose Id directly follows the last
					// one processed, or whose SSN is one of the two literal values listed.
					// Otherwise, an empty or equal Employment Code on either side marks a
					// duplicate and drops the row, while two different codes start a separate W2.
					// For example, rows 3 and 7 with codes "R" and "H" give two W2s.
					if (w2 != null &&  row.Id!= lastIndex + 1 && ssn != "000-00-0000" && ssn != "999-99-9999")
					{
						if(string.IsNullOrEmpty(w2.Values["Employment Code"])
							|| string.IsNullOrEmpty(row["Employment Code"].Value)
							|| w2.Values["Employment Code"]==row["Employment Code"].Value
							)
						{
							ValidationHelper.AddError(ref exe, "", 
                                String.Format(
                                    "Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 010-0199.",
                                    w2.Values["ENameF"],
                                    w2.Values["ENameL"], ssn),
                                   "Noncontingent SSN", ssn, row.Id, false, null);
							continue;
						}
						w2=null;
					}
					if(w2==null)
					{
						// A new W2 gets the shared company dictionary, the row's SSN and the row
						// Id as EmpIndex. newW2 marks that this row's plain columns and the W2
						// itself are to be added.
						w2=new W2();
						// Without a company row the W2 keeps its own empty company values.
						if(companyValues!=null)
							w2.CompanyValues=companyValues;
						w2.Ssn=ssn;
						w2.EmpIndex=row.Id;
						newW2=true;
					}
					lastIndex=row.Id;
					// Each row gets two fresh state boxes and two fresh local boxes, linked in
					// pairs so state box 1 goes with local box 1.
					var state1=new StateBox();
					var state2=new StateBox();
					var local1=new LocalBox();
					var local2=new LocalBox();
					
					state1.AssociatedLocal=local1;
					state2.AssociatedLocal=local2;
					local1.AssociatedState=state1;
					local2.AssociatedState=state2;
				
					state1.W2Name="E1State";
					state2.W2Name="E2State";
					local1.W2Name="E1Local";
					local2.W2Name="E2Local";
					
					var extendedValues=new Dictionary<string,ExtendedBox>();
					for(var x=1;x<=row.Length;x++)
					{
						var cell=row[x];
						// Columns starting with 12 or 14 form name/value pairs. A column ending in
						// 1 holds the name; any other ending holds the value, stored under the
						// same column name with its last character replaced by 1. Example:
						// "12a1"="D" and "12a2"="500" give key "12a1" with Name D and Value 500.
						// Empty cells add nothing.
						if(cell.ColumnName.StartsWith("12")|| cell.ColumnName.StartsWith("14"))
						{
							if(!string.IsNullOrEmpty(cell.Value))
							{
								//will be name or value.
								if(cell.ColumnName.EndsWith("1"))
								{
									if(!extendedValues.ContainsKey(cell.ColumnName))
									{
										extendedValues.Add(cell.ColumnName,new ExtendedBox());
										
									}
									extendedValues[cell.ColumnName].Name=cell.Value;
								}
								else
								{
									var key=cell.ColumnName.Substring(0,cell.ColumnName.Length-1)+"1";
									if(!extendedValues.ContainsKey(key))
									{
										extendedValues.Add(key,new ExtendedBox());
										
									}
									extendedValues[key].Value=cell.Value;
								}
							}
							continue;
						}
						// E1 and E2 columns are lowercased, the digit picks box 1 or 2, and the
						// rest of the name selects the field. For example, "E2StateWages" sets
						// state2.StateWages, and unknown suffixes are ignored.
						if(cell.ColumnName.StartsWith("E1") || cell.ColumnName.StartsWith("E2"))
						{
							var columnName=cell.ColumnName.ToLower();
							var boxNumber=int.Parse(columnName.Substring(1,1));
							var box=boxNumber==1?state1:state2;
							var locBox=boxNumber==1?local1:local2;
							columnName=columnName.Substring(2);
							switch(columnName)
							{
								case "state":
									box.State=cell.Value;
									break;
								case "stateid":
									box.StateId=cell.Value;
									break;
								case "statewages":
									box.StateWages=cell.Value;
									break;
								case "statewithheld":
									box.StateWithheld=cell.Value;
									break;
								case "local":
									locBox.Local=cell.Value;
									break;
								case "localwages":
									locBox.LocalWages=cell.Value;
									break;
								case "localwithheld":
									locBox.LocalWithheld=cell.Value;
									break;
								default:
									break;
							}
							continue;
						}
						
						// Plain columns are stored only for the row that created the W2, so a
						// later merged row adds state, local and extended boxes but leaves Values
						// unchanged.
						if(newW2)
						{
							w2.Values.Add(cell.ColumnName,cell.Value);
						}
					}
					// Boxes that IsEmpty reports as empty are dropped, so one row adds zero to two
					// states and locals, and merged rows append more.
					if(!state1.IsEmpty())w2.States.Add(state1);
					if(!state2.IsEmpty())w2.States.Add(state2);
					if(!local1.IsEmpty())w2.Locals.Add(local1);
					if(!local2.IsEmpty())w2.Locals.Add(local2);
					
					
					//handle extended values
					foreach(var kvp in extendedValues)
					{
						// Extended boxes accumulate per key across merged rows, one list entry per
						// row.
						if(!w2.ExtendedValues.ContainsKey(kvp.Key))
						{
							w2.ExtendedValues.Add(kvp.Key,new List<ExtendedBox>());
						}
						w2.ExtendedValues[kvp.Key].Add(kvp.Value);
					}
					
					
					if(newW2)
					{
						ret.Add(new KeyValuePair<string,W2>(w2.Ssn,w2));
						last=w2;
					}
				}
			}
			return ret.Select(x=>x.Value).ToList();
		}

		protected override bool ShouldUseProvider(Transport trans)
		{
			// The provider applies only when the transport has a form named w-2_ssa.
			return HasForm(trans, "w-2_ssa");
		}
    }


}
