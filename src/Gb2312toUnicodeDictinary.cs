/*
 * Looks up a two-byte GB2312 code in the shared table and returns the matching Unicode character.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

internal static partial class Gb2312toUnicodeDictinary
{
    public static Dictionary<ushort, ushort> gb2312toUnicode;
    public static bool TryGetChar(byte[] b, out char gbchar)
    {
        if (b.Length > 2) { throw new ArgumentOutOfRangeException(); }
        var t = b[0];
        b[0] = b[1];
        b[1] = t;
        // The swap, made in the caller's own array, puts the first byte high on little-endian
        // machines: bytes B0 A1 read as 0xB0A1, and minus 0x8080 give key 0x3021.
        var i = (ushort)(BitConverter.ToUInt16(b, 0) - (ushort)0x8080);
        ushort u;
        if (gb2312toUnicode.TryGetValue(i, out u))
        {
            gbchar = Encoding.Unicode.GetChars(BitConverter.GetBytes(u))[0];
            return true;
        }
        gbchar = 'e'; return false;
    }
}
