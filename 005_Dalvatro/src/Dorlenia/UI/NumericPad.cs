/*
 * Lets the user type a number into a Text and stores it in the linked param only while it lies
 * within the param's range. Open shows the param's current value in the Text with fixed decimals
 * and a suffix, shows the pad (through the fader if there is one) and raises justOpened. Keys come
 * from the keyboard, polled in Update, or from direct KeyPressed calls. Each key edits the Text
 * string, which is then parsed and colored to show whether it was accepted. Close rewrites the
 * Text from the stored value and hides the pad.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI
{
	public class NumericPad : LinkToParamInterface
	{
		public Color normalTextColor = Color.black;
		public Color errorTextColor = Color.red;
		public int decimalPrecision = 2;


		public Fader fader;

		private Text text;
		/// <summary>
		/// Set by Open, so that the first key wipes the formatted value instead of appending to it.
		/// </summary>
		private bool firstDigit;
		private string suffix = "";

		public event VoidEvent justOpened;

		public void Open(Text uiText, int precision = 1, string suffix = "") {
			this.decimalPrecision = precision;
			this.suffix = suffix;
			this.text = uiText;
			this.firstDigit = true;
			// For example, a value of 3.14159 with precision 2 and suffix " m" shows "3.14 m".
			this.text.text = this.param.Value.ToString("F" + precision.ToString()) + suffix;
			if (this.fader != null) {
				this.fader.gameObject.SetActive(true);
			} else {
				this.gameObject.SetActive(true);
			}
			if (this.fader != null) {
				this.fader.fadeEnded += JustOpened;
				this.fader.FadeIn();
			} else {
				this.JustOpened();
			}
		}

		public void Close(bool immediate = false) {
			if (this.text != null) {
				this.text.color = this.normalTextColor;
				// Shows the stored value, not the typed text, so a rejected out-of-range entry is
				// replaced by the last accepted value.
				this.text.text = Math.Round(this.param.Value, this.decimalPrecision).ToString() + suffix;
			}
			if (this.fader != null && !immediate) {
				this.fader.fadeEnded += JustClosed;
				this.fader.FadeOut();
			} else {
				this.JustClosed();
			}
		}


		private void Start() {
			if (this.fader == null) {
				this.fader = this.GetComponent<Fader>();
			}
			if (this.fader != null) {
				this.fader.gameObject.SetActive(false);
			} else {
				this.gameObject.SetActive(false);
			}
		}

		private void JustOpened() {
			if (this.justOpened != null) this.justOpened();
		}

		private void JustClosed() {
			if (this.fader != null) {
				this.fader.gameObject.SetActive(false);
			} else {
				this.gameObject.SetActive(false);
			}
		}


		private string[] keys = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", ".", "backspace" };
		private void Update() {
			foreach (string key in this.keys) {
				if (Input.GetKeyDown(key)) {
					this.KeyPressed(key);
				}
			}
		}

		/// <summary>
		/// Strips the suffix and spaces. A lone "0" counts as empty, so the next digit replaces the
		/// placeholder zero instead of giving "05".
		/// </summary>
		private string GetTextValue() {
			string text = this.text.text;
			text = text.Replace(this.suffix, "");
			text = text.Replace(" ", "");
			if (text == "0") return "";
			return text;
		}

		public void KeyPressed(string value) {
			if (this.firstDigit == true) {
				this.text.text = "0" + this.suffix;
				this.firstDigit = false;
			}
			if (value.Equals("backspace") && this.GetTextValue().Length == 0) {
				return;
			}
			if (value.Equals("backspace")) {
				this.text.text = this.GetTextValue().Substring(0, this.GetTextValue().Length - 1) + this.suffix;
			} else {
				int parsedInt;
				// Counts the points, so "12.3" splits into "12" and "3" and gives one decimal
				// point.
				var splitText = (this.GetTextValue() ?? "").Split(new char[] { '.' });
				int numberOfDecimal = splitText.Length - 1;
				if (int.TryParse(value, out parsedInt)) {
					if (numberOfDecimal < 1) {
						this.text.text = this.GetTextValue() + value + suffix;
					} else {
						// Caps the digits after the point, so with precision 2 the text "12.34"
						// ignores a further digit.
						if (splitText[1].Length < this.decimalPrecision) {
							this.text.text = this.GetTextValue() + value + suffix;
						}
					}
				} else {
					// The only non-digit key in the polled list is ".", so this lets in at most
					// one point.
					if (numberOfDecimal < 1) {
						this.text.text = this.GetTextValue() + value + suffix;
					}
				}
			}
			if (this.GetTextValue().Equals("")) {
				this.text.text = "0" + this.suffix;
			}
			float newValue;
			// Invariant culture makes '.' the decimal separator whatever the locale. If parsing
			// fails, newValue stays 0.
			float.TryParse(this.GetTextValue(), NumberStyles.Float, CultureInfo.InvariantCulture, out newValue);
			// With a range of 0 to 10, typing "1" then "2" stores 1, and "12" leaves Value at 1.
			// The check below then turns the text red.
			if (this.param.minValue <= newValue && this.param.maxValue >= newValue) {
				this.param.Value = newValue;
			}
			if (this.param.Value != newValue) {
				this.text.color = this.errorTextColor;
			} else {
				this.text.color = this.normalTextColor;
			}
		}
	}
}
