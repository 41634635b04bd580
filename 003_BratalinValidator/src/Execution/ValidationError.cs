/*
 * A single finding from a run, holding its location, help link, message, severity and the form
 * fields involved.
 */
using System.Collections.Generic;

namespace Bratalin.Validator.Execution
{
	public class ValidationError
	{
		public ScriptLocation Location { get; set; }
		public string HelpUrl { get; set; }
		public string Message { get; set; }
		public ErrorModeEnum Mode { get; set; }
		public List<KeyValuePair<string,string>> SourceFields { get; set; } 

		public ValidationError(ScriptLocation location, string helpUrl, string message, ErrorModeEnum mode, List<KeyValuePair<string,string>> srcFields = null)
		{
			Location = location;
			HelpUrl = helpUrl;
			Message = message;
			Mode = mode;
			// A null list is replaced with an empty one, so SourceFields is never null. A list
			// that is passed in is stored as given.
			if (srcFields == null)
			{ 
				SourceFields = new List<KeyValuePair<string, string>>();
			}
			else
			{ 
				SourceFields = srcFields;
			}
		}
	}
}
