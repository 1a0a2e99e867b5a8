/*
 * Supplies a pair of key names and builds two fixed English diagnostic sentences that embed an
 * integer code.
 */
using System;

internal sealed class Messages
{
    public static string[] MessageTemplates = new string[]
    {
        "INT_FROM_LOT_ID",
        "RECEIVE_ID"
    };

    public static string FormatWarning(int id)
    {
        string requestTypeName = "MInfo";
        // The id is formatted with the current culture's default integer formatting, so 42 gives
        // "MInfo couldn't find incorrect data (code 42)".
        return String.Format(@"{0} couldn't find incorrect data (code {1})",
                                requestTypeName,
                                id);
    }

    public static string FormatError(int id)
    {
        string requestTypeName = "MInfo";
        return String.Format(@"{0} found more than one value in selection (code {1})",
                                requestTypeName,
                                id);
    }
}
