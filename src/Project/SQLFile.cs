/*
 * Static class with a private StreamWriter field and private static methods for creating, writing
 * and reading SQL text; read returns null.
 */
using System;
using System.IO;

namespace LANNOLOR.Welrilio.SysCommonModule.Project
{
    public static class SQLFile
    {
        private static StreamWriter writer;
        private static void CreateSQLFile( String Filename)
        {
        }

        private static void write(String SQLtext)
        {
        }

        private static string read()
        {
            return null;
        }
    }
}
