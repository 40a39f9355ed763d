using System.Collections.Generic;
using System.Linq;
using System.Collections;
using LANNOLOR.Welrilio.DataModule.Interface.Constants;
using LANNOLOR.Welrilio.DataModule.Interface.DataConstants;
using LANNOLOR.Welrilio.SharedComponents.Constants;

namespace LANNOLOR.Welrilio.SysCommonModule.Project
{
    /// <summary>
    /// This class is to store selected features from DB.
    /// </summary>
    public class FeatureSelection
    {
        #region private fields

        private Layers _layername;
        private Hashtable selections;
        private IList _tables;


        #endregion

        #region public properties

        /// <summary>
        /// Property for getting and setting the selections.
        /// </summary>
        /// <value>The selections.</value>
        public Hashtable Selections
        {
            get { return selections; }
            set { selections = value; }
        }

        #endregion
        
        #region constructors
        
        public FeatureSelection()
        {
            // Selections starts empty, never null, unless the setter is given null.
            selections = new Hashtable();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Add selected mu by name
        /// </summary>
        /// <param name="table"></param>
        /// <param name="muid"></param>
        public void Add(Layers table, string muid)
        {
            // The muid is both key and value, so the layer is not stored and adding the same muid
            // twice throws ArgumentException from Hashtable.Add.
            selections.Add(muid, muid);
        }
        /// <summary>
        /// Add selected mu by table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="muid"></param>
        public void AddTable(Layers table, string muid)
        {
            // Keyed by layer, so a second muid for the same layer throws ArgumentException; at
            // most one muid per layer fits here.
            selections.Add(table,muid);
        }
       

        /// <summary>
        /// Despite its name this adds an entry keyed by table, with the same duplicate-key rule as
        /// AddTable.
        /// </summary>
        public void Get( DbTablesAndFields.DbTableNames table, string muid)
        {
            selections.Add(table, muid);
        }

        public List<string> GetSelectedMuid(string table)
        {
            return null;
        }

        #endregion
    }
}
