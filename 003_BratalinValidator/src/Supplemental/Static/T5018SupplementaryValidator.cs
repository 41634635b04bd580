/*
 * Checks that a T5018 filing's period spans exactly one year. It loads the transport and reads the
 * filing start and end dates from the header. If the end is not the day before the start's
 * one-year anniversary, it adds an error. It only runs for transports that contain the T5018
 * official form.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.Static;

public class T5018SupplementaryValidator : SupplementaryValidator
{
    public override ExecutionResult Run(TransportProvider trans, OutputBase output)
    {
        var ret = new ExecutionResult
        {
            NoMapping = false,
            NoTransport = false
        };
        
        var xml = trans.Load();
        DateTime start;
        DateTime end;

        // A failure to read the named date elements, such as a missing element, falls back to the
        // d1 and d2 attributes of the first f element; a failure there is not caught.
        try
        {
            start = DateTime.Parse(xml.Header.GetElementsByTagName("FilingFirstDate")[0].FirstChild.Value).Date;
            end = DateTime.Parse(xml.Header.GetElementsByTagName("FilingLastDate")[0].FirstChild.Value).Date;
        }
        catch
        {
            start = DateTime.Parse(xml.Header.GetElementsByTagName("f")[0].Attributes!["d1"].Value).Date;
            end = DateTime.Parse(xml.Header.GetElementsByTagName("f")[0].Attributes!["d2"].Value).Date;
        }

        // Times of day are dropped by .Date. A start on the first of a month passes only when the
        // end is the last day of the previous month one year later.
        if (start.AddYears(1).AddDays(-1) != end)
        {
            ValidationHelper.AddError(ref ret, "", "Form Period Dates for T5018s should be a full fiscal year based on the company's setup in the CRA System.", "Invalid FilingFirstDate/FilingLastDate");
        }
        return ret;
    }

    /// <summary>
    /// This validator is selected only for transports that carry the T5018 official form.
    /// </summary>
    protected override bool ShouldUseProvider(Transport trans)
    {
        return HasForm(trans, "T5018_OFFICIAL_FORM");
    }
}
