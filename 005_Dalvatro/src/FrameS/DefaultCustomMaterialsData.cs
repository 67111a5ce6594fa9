/*
 * Holds an inspector-editable list of default custom materials, each mapping an original material
 * name to a material name and a base color that defaults to white.
 */
using System;
using UnityEngine;

namespace FrameS
{
	public class DefaultCustomMaterialsData : MonoBehaviour
	{
		public DefaultCustomMaterialData[] datas;
	}

	[Serializable]
	public class DefaultCustomMaterialData
	{
		public string originalMaterialName;
		public string materialName;
		public Color baseColor = Color.white;
	}
}
