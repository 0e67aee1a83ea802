/*
 * Holds a path of tab ids as one string joined by '_', the same format BaseViewModel writes into
 * the navigation bundle. PopId consumes the path from the left, mutating TabId, so repeated calls
 * walk it one id at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Galnolio.MvvmCross.Core
{
    public class TabsObject
    {
        public TabsObject(params int[] ids)
        {
            this.TabId = string.Join(SEPARATOR.ToString(), ids);
        }

        public TabsObject(string ids)
        {
            this.TabId = ids;
        }

        public string TabId { get; private set; }

        public List<int> IDs
        {
            get
            {
                // Parses every segment on each read; an empty TabId splits into one empty segment,
                // and int.Parse throws FormatException.
                return TabId.Split(new char[] { SEPARATOR }).Select(int.Parse).ToList();
            }
        }

        public const char SEPARATOR = '_';

        /// <summary>
        /// Determins if instance has more then one Id
        /// </summary>
        /// <returns><c>true</c>, if instance has two tabd, <c>false</c> otherwise.</returns>
        public bool IsCombinedTabs()
        {
            if (string.IsNullOrEmpty(TabId))
                return false;

            return TabId.Contains(SEPARATOR.ToString());
        }

        /// <summary>
        /// Pop the Id of current Tab
        /// </summary>
        /// <returns>The current Tab Id</returns>
        public int? PopId()
        {
            // Trace for "1_4_7": returns 1 leaving "4_7", then 4 leaving "7", then 7 leaving an
            // empty string, then null.
            if (string.IsNullOrEmpty(TabId))
                return null;

            if (IsCombinedTabs())
            {
                int separatorIndex = TabId.IndexOf(SEPARATOR);
                int currentTabId = int.Parse(TabId.Substring(0, separatorIndex));
                TabId = TabId.Substring(separatorIndex + 1);

                return currentTabId;
            }
            else
            {
                int currentTabId = int.Parse(TabId);
                TabId = string.Empty;

                return currentTabId;
            }
        }
    }
}
