/*
 * Converts bytes to and from a Base64 form whose bytes are alphabet indexes rather than
 * characters.
 */
using System;
using System.Collections.Generic;

static class Base64
{

    private static List<char> base64_encode_map = new List<char>("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=".ToCharArray());

    public static byte[] Encode(byte[] bindata)
    {
        string b64str = Convert.ToBase64String(bindata);

        char[] base64char = b64str.ToCharArray();
        byte[] base64bytep = new byte[base64char.Length];
        for (int i = 0; i < base64char.Length; ++i)
        {
            // For example 'A' becomes 0, '/' becomes 63 and the padding '=' becomes 64.
            base64bytep[i] = (byte)base64_encode_map.IndexOf(base64char[i]);
        }

        return base64bytep;
    }
    public static byte[] Decode(byte[] base64)
    {
        string b64 = "";
        for (int i = 0; i < base64.Length; i++)
        {
            // Each byte must be 0 to 64; a larger value throws ArgumentOutOfRangeException from
            // the list indexer.
            char c = base64_encode_map[base64[i]];
            b64 += c;
        }
        byte[] data = Convert.FromBase64String(b64);
        
        return data;
    }

    
}
