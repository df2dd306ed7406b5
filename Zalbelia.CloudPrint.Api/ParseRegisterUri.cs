/*
 * Splits a register URI into a command type, taken from its first path segment, and a list of the
 * remaining segments as parameters. Parse rejects URIs with fewer than two segments by throwing
 * InvalidRegisterUriException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalbelia.CloudPrint.Api;

public class ParseRegisterUri
{
    public ParseRegisterUriType ParseRegisterUriType { get; }
    public List<string> Param { get; }

    private ParseRegisterUri(ParseRegisterUriType parseRegisterUriType, List<string> param)
    {
        ParseRegisterUriType = parseRegisterUriType;
        Param = param;
    }

    public static ParseRegisterUri Parse(Uri uri)
    {
        if (uri.Segments.Length < 2)
        {
            throw new InvalidRegisterUriException(uri.ToString());
        }

        return new ParseRegisterUri(FindType(uri), FindParam(uri));
    }

    private static ParseRegisterUriType FindType(Uri uri)
    {
        // Uri.Segments keep their trailing slash, hence StartsWith; this also means a segment such
        // as "registerX" counts as Register.
        if (uri.Segments[1].StartsWith("register"))
        {
            return ParseRegisterUriType.Register;
        }

        if (uri.Segments[1].StartsWith("reinstall"))
        {
            return ParseRegisterUriType.Reinstall;
        }
        
        if (uri.Segments[1].StartsWith("acrobat-location"))
        {
            return ParseRegisterUriType.AcrobatLocation;
        }
        
        if(uri.Segments[1].StartsWith("check-acrobat-location"))
        {
            return ParseRegisterUriType.CheckAcrobatLocation;
        }
        
        if (uri.Segments[1].StartsWith("heartbeat"))
        {
            return ParseRegisterUriType.Heartbeat;
        }

        return ParseRegisterUriType.Unknown;
    }
    
    private static List<string> FindParam(Uri uri)
    {
        return uri.Segments.Length > 2 ? new List<string>(uri.Segments.Skip(2)) : new List<string>(0);
    }
}
