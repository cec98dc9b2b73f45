/*
 * Holds the folder for info files; defaults to the application base directory.
 */
using System;

namespace ZalmeNo.Internal
{
    public static class Cfg
    {
        public static string PathInfoFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}
