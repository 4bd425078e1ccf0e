/*
 * Shows the bound string in a TextMeshProUGUI through formatString. A formatted result starting
 * with '@' is read as a context path, and the string stored there is shown instead. With
 * isNumericBool, an integer string picks an entry of isNumericBoolText.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class TextMeshProBinding : ComponentBinding<TextMeshProUGUI, string>
	{
		public bool isNumericBool;
		public List<string> isNumericBoolText;

		public Transform container;
		public string formatString = "{0}";

		public bool LogNULL = true;

		protected override string LoadResource(string path)
		{
			return context.GetValue<string>(path);
		}

		protected override void OnValueChanged(string value)
		{
			// Empty input shows "[NULL]" only in a debug build in the editor with LogNULL on.
			// Otherwise the text component is disabled until a non-empty value arrives.
			if (string.IsNullOrEmpty(value))
			{
				if (LogNULL && Application.isEditor && Debug.isDebugBuild)
				{
					component.text = "[NULL]";
				}
				else
				{
					component.enabled = false;
				}

				return;
			}

			component.enabled = true;

			string formattedValue = string.Format(formatString, value);
			// For example, formatString "@labels.{0}" and value "title" read context path
			// "labels.title".
			if (formattedValue[0] == '@')
			{
				string resourceValue = LoadResource(formattedValue.Substring(1));

				// Without a container, an empty lookup falls to the else branch and sets the text
				// to that empty result.
				if (string.IsNullOrEmpty(resourceValue) && container != null)
				{
					container.gameObject.SetActive(false);
				}
				else
				{
					if (container != null)
					{
						container.gameObject.SetActive(true);
					}
					component.text = resourceValue;
				}
			}
			else
			{

				if (isNumericBool && isNumericBoolText.Count >= 2)
				{
					int formatValue = 0;
					// A value that does not parse becomes 0, and the parsed number must be a valid
					// index into isNumericBoolText; "1" shows the second entry.
					int.TryParse(value, out formatValue);
					component.text = isNumericBoolText[formatValue];
				}
				else
				{
					component.text = string.Format(formatString, value);
				}
			}
		}
	}
}
