/*
 * Holds a bot's profile as read from the service JSON, with BotInfoResponse carrying it under
 * value. It derives two chat texts from that profile: numbered welcome suggestions built from the
 * options, and the privacy notice to show for the privacy id the caller already has.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zallevel.Unity.Chat.Legacy
{

#pragma warning disable CS0649

	[DataContract]
	public class BotInfo
	{
		[DataMember(Name = "botId")]
		public string BotId;

		[DataMember(Name = "gender")]
		public string Gender;

		[DataMember(Name = "lang")]
		public string Lang;

		[DataMember(Name = "name")]
		public string Name;

		[DataMember(Name = "sttAliases")]
		public Alias[] Aliases = new Alias[0];

		[DataMember(Name = "voiceId")]
		public string VoiceId;

		[DataMember(Name = "welcomeMessage")]
		public string WelcomeMessage;

		[DataMember(Name = "welcomeBackMessage")]
		public string WelcomeBackMessage;

		[DataMember(Name = "welcomeVideo")]
		public string WelcomeVideo;

		[DataMember(Name = "privacyMessage")]
		public string PrivacyMessage;

		[DataMember(Name = "privacyDisclaimeId")]
		public int PrivacyDisclaimeId;

		[DataMember(Name = "privacyUpdateMessage")]
		public string PrivacyUpdateMessage;

		[DataMember(Name = "privacyUrl")]
		public string PrivacyUrl;

		[DataMember(Name = "options")]
		public List<OptionItem> Options;

		public List<Message.SuggestionData> GetWelcomeSuggestions()
		{
			List<Message.SuggestionData> list = new List<Message.SuggestionData>();

			if (Options != null)
			{
				int index = 1;
				foreach (OptionItem item in Options)
				{
					if (item.OptionType == "NextQuestion")
					{
						Message.SuggestionData suggestion = new Message.SuggestionData(item.OptionText, item.OptionId,
							item.OptionType, item.NextQuestionType, item.Command);
						// Only NextQuestion options are kept and numbered from 1, and skipped ones
						// take no number; a null Options gives an empty list.
						suggestion.Number = index;
						list.Add(suggestion);
						index++;
					}
				}
			}

			return list;
		}

		public string GetPrivacyMessage(string apiUrl, string privacyId)
		{
			string message = string.Empty;

			// A null or empty privacyId selects the full privacy message; otherwise the update
			// message is used only when privacyId differs from PrivacyDisclaimeId as text, and a
			// match leaves the message empty.
			if (string.IsNullOrEmpty(privacyId))
			{
				message = PrivacyMessage;
			}
			else
			{
				if (PrivacyDisclaimeId.ToString() != privacyId)
				{
					message = PrivacyUpdateMessage;
				}
			}

			if (!string.IsNullOrEmpty(message))
			{
				// Each "/privacy" occurrence is prefixed with apiUrl before the HTML is turned
				// into plain text.
				message = message.Replace("/privacy", apiUrl + "/privacy");
			}

			return ZallevelHtmlConverter.ConvertoToPlainText(message);
		}
	}

	[DataContract]
	class BotInfoResponse : Response
	{
		[DataMember(Name = "value")]
		public BotInfo Value = null;
	}

#pragma warning restore CS0649
}
