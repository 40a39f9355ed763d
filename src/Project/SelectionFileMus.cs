using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using LANNOLOR.Welrilio.DataModule.Interface.DataConstants;
using LANNOLOR.Welrilio.SharedComponents.Constants;

namespace LANNOLOR.Welrilio.SysCommonModule.Project
{
    /// <summary>
    /// This class write or read a .mus file
    /// .Mus files hold and write info on which muids to select for a layer
    /// INput for the selection of muids in LANNOLOR.Welrilio
    /// </summary>
    public static class SelectionFileMus
    {
        #region fields
        private static StreamWriter writer;
        private static StreamReader reader;
        #endregion
        
        #region methods

        // Each call closes the stream that an earlier call left in its field before replacing it.
        public static void CreateSelectionFileMus(string Filename )
        {
            if (writer != null) writer.Close();
            writer = System.IO.File.CreateText(Filename);
        }

        public static void OpenFileMus(String Filename)
        {
            if (reader != null) reader.Close();
            reader = new StreamReader(Filename);
        }
        /// <summary>
        /// Create the file for a selection
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="selection"></param>
        public static void Write(String Filename,FeatureSelection selection)
        {
            if (writer != null) writer.Close();
            writer = System.IO.File.CreateText(Filename);
        }

        /// <summary>
        /// Read a file with selections to LANNOLOR.Welrilio clone
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public static FeatureSelection Read(string Filename,Layers layerid) 
        {
            if (reader != null) reader.Close();
            reader = new StreamReader(Filename);
            FeatureSelection sel = new FeatureSelection();
            string ln;
            // Several blocks for the same layer are all read, but a muid repeated in them throws
            // from FeatureSelection.Add.
            while ((ln = reader.ReadLine()) != null)
            {
                if (ln == "")
                {
                    continue;
                }
                // Lines are skipped until the layer's table name line; the muids follow it up to
                // the next blank line or end of file.
                if (ln != EnumEx.GetLayerTableName(layerid))
                {
                    continue;
                }
                else
                {
                    ln = reader.ReadLine();
                    while (ln != null && ln != "")
                    {
                        sel.Add(layerid, ln);
                        ln = reader.ReadLine();
                    }
                }
            }
            reader.Close();
            return sel;
        }

        /// <summary>
        /// Read a file with selections of any layer
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public static FeatureSelection Read(string Filename)
        {
            if (reader != null) reader.Close();
            reader = new StreamReader(Filename);
            FeatureSelection sel = new FeatureSelection();
            string ln = reader.ReadLine();
            while (ln != null)
            {
                if (ln == "")
                {
                    ln = reader.ReadLine();
                    continue;
                }
                else
                {
                    // A block's first line names its layer; an unknown name throws
                    // ArgumentException. Its muids follow up to the next blank line.
                    Layers layerid = EnumEx.GetValueFromDescription<Layers>(ln);
                    ln = reader.ReadLine();
                    while (ln != null && ln != "")
                    {
                        sel.Add(layerid, ln);
                        ln = reader.ReadLine();
                    }
                }
            }
            reader.Close();
            return sel;
        }

        #endregion
    }

    public static class EnumEx
    {
        public static T GetValueFromDescription<T>(string description)
        {
            Type type = typeof(T);
            if (!type.IsEnum)
                throw new InvalidOperationException();

            // A field with a DescriptionAttribute matches only by its description; one without
            // matches by its field name.
            foreach (var field in type.GetFields())
            {
                var attribute = Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) as DescriptionAttribute;

                if (attribute != null)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException("Not found.", "description");
        }

        public static string GetLayerTableName(Enum value)
        {
            // A value that is no single named member, such as a combined flag value, gives no
            // field, and fi is null here.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute), false);

            if (attributes != null &&  attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
    }
}
