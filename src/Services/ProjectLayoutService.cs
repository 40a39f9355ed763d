/*
 * Stores layout properties as a two-level map from item name to property name to value.
 * AddModuleProperty creates an item's map on first use and overwrites values already present.
 * GetProperty and GetAllProperties read back without throwing on unknown names, and Clear drops
 * every item.
 */
namespace LANNOLOR.Welrilio.SysCommonModule.Services
{
    using System;
    using System.Collections.Generic;

    public class ProjectLayoutService
    {
        private readonly Dictionary<string, Dictionary<string, object>> _itemsLayout = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Exposes the live map, so callers can change stored layout directly.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> LayoutItems { get { return _itemsLayout; } }

        public void Clear()
        {
            _itemsLayout.Clear();
        }

        /// <summary>
        /// Throws when either name is null or empty. Adding a property that already exists replaces
        /// its value rather than failing.
        /// </summary>
        public void AddModuleProperty(string itemName, string propName, object propertyValue)
        {
            if ((string.IsNullOrEmpty(itemName)) || (string.IsNullOrEmpty(propName)))
            {
                throw new Exception("Invalid Item name or property name.");
            }

            if (!_itemsLayout.ContainsKey(itemName))
            {
                _itemsLayout.Add(itemName, new Dictionary<string, object>());
            }

            Dictionary<string, object> propertyList = _itemsLayout[itemName];

            if (propertyList != null)
            {
                if (!propertyList.ContainsKey(propName))
                {
                    propertyList.Add(propName, propertyValue);
                }
                else
                {
                    propertyList[propName] = propertyValue;
                }
            }

        }

        /// <summary>
        /// Returns null for an empty name, an unknown item or an unknown key, and also when the
        /// stored value is itself null; callers cannot tell these cases apart.
        /// </summary>
        public object GetProperty(string itemName, string key)
        {
            if ((!string.IsNullOrEmpty(itemName)) && (!string.IsNullOrEmpty(key)) && (_itemsLayout.ContainsKey(itemName)))
            {
                if (_itemsLayout[itemName].ContainsKey(key))
                {
                    return _itemsLayout[itemName][key];
                }
            }

            return null;
        }

        /// <summary>
        /// For a known item, this returns the stored dictionary itself. For an unknown one it
        /// returns a new empty dictionary, and anything added to that is not kept in the layout.
        /// </summary>
        public Dictionary<string, object> GetAllProperties(string itemName)
        {
            if ((!string.IsNullOrEmpty(itemName)) && (_itemsLayout.ContainsKey(itemName)))
            {
                return _itemsLayout[itemName];
            }
            return new Dictionary<string, object>();
        }
    }
}
