using UnityEngine;
using System;
using System.Xml.Serialization;
using Dorlenia;
using System.ComponentModel;
using Dorlenia.ExtendColors;

namespace FrameS{
	/// <summary>
	/// Contain informations about the procedure in json
	/// </summary>
	public class ProcedureOptions{
		static public readonly Color DEFAULT_PLANE_COLOR = Color.white;
		public static readonly float DEFAULT_PLANE_HEIGHT = 0f;

		/// <summary>
		/// the color of the collider plane in hex
		/// </summary>
		/// <value>The plane color.</value>
		[DefaultValue(null)] public string planeColor { get; set; }

		/// <summary>
		/// Kept out of XML; it is rebuilt from planeColor by Init, SetColor or RefreshColor after
		/// loading.
		/// </summary>
		[XmlIgnore]
		public Color planeColorUnity { get; private set;}

		/// <summary>
		/// the height of the floor 
		/// </summary>
		/// <value>The height of the plane.</value>
		public float planeHeight { get; set; } = DEFAULT_PLANE_HEIGHT;

        /// <summary>
        /// Resets to white at height 0.
        /// </summary>
        public void Init(){
			Init(DEFAULT_PLANE_COLOR,DEFAULT_PLANE_HEIGHT);
		}

		public void Init(string colorHex,float height){
			planeColor = colorHex;
			planeHeight = height;
			InitColor(planeColor);
		}

		public void Init(Color color,float height){
			planeColor = color.ToHexString();
			planeColorUnity = color;
			planeHeight = height;
		}

		/// <summary>
		/// A null source resets to defaults instead of keeping the current values.
		/// </summary>
		public void Import(ProcedureOptions toImport){
			if (toImport == null){
				Init();
				return;
			}
			Init(toImport.planeColor,toImport.planeHeight);
		}

		public void SetColor(string colorHex){
			planeColor = colorHex;
			InitColor(colorHex);
		}

		public void SetColor(Color color){
			planeColorUnity = color;
			planeColor = color.ToHexString();
		}

		/// <summary>
		/// Call after deserializing, because only planeColor is read from the file and
		/// planeColorUnity is not updated on its own.
		/// </summary>
		public void RefreshColor(){
			InitColor(planeColor);
		}

		private void InitColor(string colorString){
			//if hex color is set from the client use it, if it is null use the default plane color which is UnityEngine.Color.white
			if (String.IsNullOrEmpty(colorString)){
				planeColorUnity = DEFAULT_PLANE_COLOR;
			}
			else{
				// A null or empty string falls back to white; any other string is parsed as hex.
				planeColorUnity = ColorExtensions.ThreadSafeColorFromHexString(colorString);
			}
		}
	}
}
