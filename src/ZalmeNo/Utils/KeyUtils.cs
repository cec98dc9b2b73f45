/*
 * Turns key bytes into uppercase hex without separators, so the bytes 0A 0B give "0A0B".
 */
using System;
using Google.Protobuf;

namespace ZalmeNo.Utils
{
    public static class KeyUtils
    {
        public static string ToKeyString(ByteString key)
        {
            return BitConverter.ToString(key.ToByteArray()).Replace("-", "");
        }
    }
}
