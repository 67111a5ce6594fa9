/*
 * Holds descriptive data for a material: a name, lists of categories and tags, and free-form flags
 * kept as one comma-separated string in meta_info. The Set methods keep each collection free of
 * new duplicates: they add an entry only when it is absent and remove it when present.
 * MatchFilters tests the data against optional filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorlenia.Lib3D
{
	public class MaterialInfo
	{
		public string name = "";
		public List<string> categories = new List<string>();
		public List<string> tags = new List<string>();
		public string meta_info = "";

		private char[] flagSeparator = new char[] { ',' };
		private string flagSeparatorString = ",";

		public MaterialInfo()
		{
		}

		public MaterialInfo(string name)
		{
			this.name = name;
		}

		public bool HasCategory(string category)
		{
			return categories.Contains(category);
		}

		public void SetCategory(string category, bool value)
		{
			if (value)
			{
				if (!categories.Contains(category))
				{
					categories.Add(category);
				}
			}
			else
			{
				if (categories.Contains(category))
				{
					categories.Remove(category);
				}
			}
		}

		public bool HasTag(string tag)
		{
			return tags.Contains(tag);
		}

		public void SetTag(string tag, bool value)
		{
			if (value)
			{
				if (!tags.Contains(tag))
				{
					tags.Add(tag);
				}
			}
			else
			{
				if (tags.Contains(tag))
				{
					tags.Remove(tag);
				}
			}
		}

		public string[] GetFlagsArray()
		{
			// Empty entries are dropped, so "a,,b" or a trailing comma yields just a and b. An
			// empty meta_info yields an empty array.
			return meta_info.Split(flagSeparator, StringSplitOptions.RemoveEmptyEntries);
		}

		public bool HasFlag(string flag)
		{
			int index = Array.IndexOf(this.GetFlagsArray(), flag);
			return index >= 0;
		}

		public void SetFlag(string flag, bool value)
		{
			// The string is rebuilt from the parsed list, so setting any flag also drops empty
			// entries. For example, "a,,b" followed by SetFlag("c", true) becomes "a,b,c".
			List<string> existingTags = new List<string>(GetFlagsArray());//convert to list for easier add/remove operations
			if (value)
			{
				if (!existingTags.Contains(flag))
				{
					existingTags.Add(flag);
				}
			}
			else
			{
				if (existingTags.Contains(flag))
				{
					existingTags.Remove(flag);
				}
			}
			meta_info = String.Join(flagSeparatorString, existingTags.ToArray());
		}

		/// <summary>
		/// Every non-empty filter must match: at least one shared category, at least one shared
		/// tag, and a name containing nameFilter as a case-sensitive substring. Null or empty
		/// filters are skipped, so a call with no arguments returns true.
		/// </summary>
		public bool MatchFilters(List<string> categoriesFilter = null, List<string> tagsFilter = null, string nameFilter = null)
		{
			if (categoriesFilter != null && categoriesFilter.Count > 0)
			{
				if (categories.Intersect(categoriesFilter).Any() == false) return false;
			}
			if (tagsFilter != null && tagsFilter.Count > 0)
			{
				if (tags.Intersect(tagsFilter).Any() == false) return false;
			}
			if (!string.IsNullOrEmpty(nameFilter))
			{
				if (name.Contains(nameFilter) == false) return false;
			}
			return true;
		}
	}
}
