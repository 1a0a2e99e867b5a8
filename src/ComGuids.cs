/*
 * Holds a fixed table of COM identifiers as static Guid fields and turns a Guid into a compact
 * text form. The fields are set from literal strings when the type is first used. FormatGuid is a
 * pure function that reads none of them: callers pass any Guid, typically one of these fields, and
 * get back a string with no separators.
 */
using System;

/// <summary>
/// Declares only static members and has no instance state.
/// </summary>
internal sealed class ComGuids
{
    /// <summary>
    /// Each identifier is a public static field rather than readonly or const, so it is created
    /// once during type initialization and any code with access to the class can replace it. The
    /// values are parsed from the hyphenated 8-4-4-4-12 form, and a malformed literal would throw a
    /// TypeInitializationException on first use of the class.
    /// </summary>
    public static Guid ComIdentifier01 = new Guid("11F189F2-85F3-4AF6-84EB-A20E1EBFB7DD");
    public static Guid ComIdentifier02 = new Guid("B1F595CB-CB32-4E1E-AED3-2640704113D5");
    public static Guid ComIdentifier03 = new Guid("742BA343-6E37-4E3C-9A05-1ECE38EA8F14");
    public static Guid ComIdentifier04 = new Guid("DC8CC6C1-57A0-44F4-86F7-772AB34FBB62");
    public static Guid ComIdentifier05 = new Guid("9E9BE9DC-81D9-4AAC-8303-EC06030C27EA");
    public static Guid ComIdentifier06 = new Guid("ED1BDFB4-F3D4-41E7-BF38-7E9D9E3C8096");
    public static Guid ComIdentifier07 = new Guid("4285E7BE-B929-44FB-9E91-1B88106E68A6");
    public static Guid ComIdentifier08 = new Guid("5DFDD7FC-70B5-4D64-B1B1-B774CF1B80E7");
    public static Guid ComIdentifier09 = new Guid("C8BEBBC6-039D-47B5-8028-EB35C0B9C6FC");
    public static Guid ComIdentifier10 = new Guid("71BBB542-7738-4026-A6D1-2F4FCC0C314A");
    public static Guid ComIdentifier11 = new Guid("7209D4E4-74B2-4AE4-8940-03EA6003C58E");
    public static Guid ComIdentifier12 = new Guid("A9EF11A3-56A5-4098-A268-1CABA80FE91C");
    public static Guid ComIdentifier13 = new Guid("6971257E-DAB3-42D9-B4AC-307654FF9B55");
    public static Guid ComIdentifier14 = new Guid("0F3E6AEE-7C49-42B7-9408-30AAC26E949F");
    public static Guid ComIdentifier15 = new Guid("A8814163-7F3F-4625-9AC0-7E5E6CDD39FD");
    public static Guid ComIdentifier16 = new Guid("D1B34FC2-6D10-4D42-B395-46A49ED1AF8C");
    public static Guid ComIdentifier17 = new Guid("DAC36EEE-F252-4C0F-B533-181F657C4683");
    public static Guid ComIdentifier18 = new Guid("2189A3D7-DE66-4954-BAA2-14133ACAF355");
    public static Guid ComIdentifier19 = new Guid("4C7AD03D-3B6A-4B37-A57F-0E17C0F49A28");
    public static Guid ComIdentifier20 = new Guid("F5CD16D2-A8B3-4FF2-A125-1F679B3D341E");
    public static Guid ComIdentifier21 = new Guid("2437139F-2F87-4263-A617-304CA2666028");
    public static Guid ComIdentifier22 = new Guid("34BC2524-C56C-4879-88A4-5B1E58684BF2");
    public static Guid ComIdentifier23 = new Guid("C50F93B6-8C33-4840-9071-10748EC4AEFE");
    public static Guid ComIdentifier24 = new Guid("3BD864A1-F59A-453E-A87B-68CB5D9FEC01");
    public static Guid ComIdentifier25 = new Guid("51642A47-2ACB-42EF-8DCA-6A652E81FEC0");
    public static Guid ComIdentifier26 = new Guid("37D48513-C85E-46AC-99EA-FBFCECD959F5");
    public static Guid ComIdentifier27 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier28 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier29 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier30 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier31 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier32 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier33 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier34 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier35 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier36 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier37 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier38 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier39 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier40 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier41 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier42 = new Guid("00000000-0000-0000-0000-000000000000");
    public static Guid ComIdentifier43 = new Guid("00000000-0000-0000-0000-000000000000");

    /// <summary>
    /// Any Guid value is accepted, and the method cannot fail because the N format always yields
    /// exactly 32 characters.
    /// </summary>
    public static string FormatGuid(Guid id)
    {
        // The N format gives 32 lowercase hexadecimal digits with no hyphens or braces, so every
        // Substring below stays in range.
        string full = id.ToString("N");
        // The eleven pieces span offsets 0 to 31 back to back (8+4+4 plus eight pairs of 2 makes
        // 32), and the format string puts nothing between placeholders, so the result matches full
        // character for character; for example, a Guid written in 8-4-4-4-12 form with hyphens
        // comes out as the same 32 digits, lowercase, with the hyphens dropped.
        return String.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}", full.Substring(0, 8), full.Substring(8, 4), full.Substring(12, 4), full.Substring(16, 2), full.Substring(18, 2), full.Substring(20, 2), full.Substring(22, 2), full.Substring(24, 2), full.Substring(26, 2), full.Substring(28, 2), full.Substring(30, 2));
    }
}
