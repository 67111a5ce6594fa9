/*
 * Maps the legacy chat service's JSON payloads to data contracts and turns replies into Message
 * objects for the chat view. ToBotMessages flattens one conversation reply: each spoken entry of
 * each answer becomes a message sharing one group id and time, while media, payload, raw data,
 * suggestions and any form field are gathered across answers and attached only to the last
 * message. HistoryItem rebuilds earlier exchanges as a user message plus a bot message marked as
 * history. CreateResponse and TTSResponse fill an existing message from a speech reply, and the
 * response wrappers share the Response base fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zallevel.Unity.Chat.Legacy
{

	#pragma warning disable CS0649

	[DataContract]
	public class Conversate
	{
		[DataMember(Name = "conversationId")]
		public string ConversationId;

		[DataMember(Name = "questionId")]
		public string QuestionId;

		[DataMember(Name = "botId")]
		public string BotId;

		[DataMember(Name = "answerList")]
		public List<AnswerItem> AnswerList;

		[DataMember(Name = "userQuestionText")]
		public string UserQuestionText;

		/// <summary>
		/// Returns an empty list when AnswerList is null or no answer has spoken entries; the
		/// media, options and field data gathered along the way are then dropped, since they only
		/// ride on a last message.
		/// </summary>
		public List<Message> ToBotMessages(string apiUrl)
		{
			List<Message> messages = new List<Message>();
			List<Message.SuggestionData> suggestions = null;
			Message.FormFieldData field = null;
			string media = null;
			string mediaType = null;
			string rawData = null;
			string payload = null;

			// One local time and its timestamp are taken once, so every message from this reply
			// shares the same GroupId and Timestamp.
			DateTime localTime = Utility.GetLocalTime();
			string groupId = Utility.GetTimeStamp(localTime);

			if (AnswerList != null)
			{
				foreach (AnswerItem answerItem in AnswerList)
				{
					if (answerItem.TTSAnswerList != null)
					{
						foreach (TTSAnswerItem tts in answerItem.TTSAnswerList)
						{
							Message msg = new Message(BotId);

							msg.GroupId = groupId;
							msg.GroupType = answerItem.AnswerType;
							msg.QuestionId = answerItem.QuestionId;
							msg.AnswerId = answerItem.AnswerId;
							msg.AnswerType = answerItem.AnswerType;
							msg.ConversationId = ConversationId;
							msg.ConversationItemId = answerItem.ConversationItemId;
							msg.Html = tts.HtmlText;
							msg.Text = tts.PlainText;
							AudioUtils.FillAudioData(apiUrl, ref msg, tts.AudioUrl, tts.LipSync);
							msg.MySelf = false;
							msg.Timestamp = localTime;
							msg.History = false;

							// The field is built only inside the spoken-entry loop, so an answer
							// with a Field but no spoken entries creates none. The variable
							// outlives the answer item, so a later answer can refill an earlier
							// field.
							if (answerItem.Field != null)
							{
								field = new Message.FormFieldData(answerItem.Field.FieldName, answerItem.Field.FieldType);
							}

							messages.Add(msg);
						}
					}

					// These are overwritten by each answer item, so the last answer's media, media
					// type, raw data and payload win, null included.
					media = answerItem.Media;
					mediaType = answerItem.MediaType;
					rawData = answerItem.RawData;
					payload = answerItem.Payload;
					// Suggestions are replaced only when an answer has Options; an answer with
					// null Options keeps the previous answer's list.
					if (answerItem.Options != null)
					{
						suggestions = new List<Message.SuggestionData>();

						int index = 1;
						foreach (OptionItem item in answerItem.Options)
						{
							// Both NextQuestion and Downvote become suggestions, numbered from 1
							// within this answer; for types Downvote, AdmissibleValue,
							// NextQuestion the numbers are 1 and 2.
							if (item.OptionType == "NextQuestion" || item.OptionType == "Downvote")
							{
								Message.SuggestionData suggestion = new Message.SuggestionData(item.OptionText, item.OptionId,
									item.OptionType, item.NextQuestionType, item.Command);
								suggestion.Number = index;
								suggestion.ConversationItemId = answerItem.ConversationItemId;
								suggestions.Add(suggestion);
								index++;
							}
						}

						if (field != null && answerItem.Field != null)
						{
							// An empty limit defaults to "1", written back onto the answer item
							// itself.
							if (string.IsNullOrEmpty(answerItem.Field.MaxValuesToSelect))
								answerItem.Field.MaxValuesToSelect = "1";
							field.Scrollable = answerItem.Field.CustomPicker;
							field.Fullscreen = answerItem.Field.ShowInFullscreen;
							// Fresh lists replace any options left on a field reused from an
							// earlier answer.
							field.Options = new List<Message.FieldOption>();
							field.SuggestedOptions = new List<Message.FieldOption>();
							foreach (OptionItem item in answerItem.Options)
							{
								if (item.OptionType == "AdmissibleValue")
								{
									var option = new Message.FieldOption(item.OptionText, item.OptionValue,
										item.Id, item.OptionType);
									field.Options.Add(option);
								}

								// A suggested option comes from an admissible or suggested value
								// whose SuggestionType is SuggestedValue, so one admissible value
								// can land in both Options and SuggestedOptions.
								if ((item.OptionType == "AdmissibleValue" || item.OptionType == "SuggestedValue") && item.SuggestionType == "SuggestedValue")
								{
									var suggestopt = new Message.FieldOption(item.OptionText, item.OptionValue,
										item.Id, item.OptionType);
									field.SuggestedOptions.Add(suggestopt);
								}

								// If several skip or end values appear, the last one of each kind
								// is kept.
								if (item.OptionType == "SkipValue")
								{
									field.SkipOption = new Message.FieldOption(item.OptionText, item.OptionValue,
										item.Id, item.OptionType);
								}

								if (item.OptionType == "EndValue")
								{
									field.AbortOption = new Message.FieldOption(item.OptionText, item.OptionValue,
										item.Id, item.OptionType);
								}

								// This runs on every option and is clamped to the range from 1 to
								// the number of admissible values seen so far; after the last
								// option the full count applies. Example: limit "3" with two
								// admissible values gives 2, and limit "0" with none gives 1. A
								// limit that is not an integer makes int.Parse throw.
								field.MaxValuesToSelect = int.Parse(answerItem.Field.MaxValuesToSelect);
								if (field.MaxValuesToSelect > field.Options.Count)
									field.MaxValuesToSelect = field.Options.Count;
								if (field.MaxValuesToSelect < 1)
									field.MaxValuesToSelect = 1;
							}
						}
					}
				}
			}

			// The collected extras go on the last message only, and the field is set there only
			// when one was built.
			if (messages.Count > 0)
			{
				Message lastMessage = messages[messages.Count - 1];
				lastMessage.Media = media;
				lastMessage.MediaType = mediaType;
				lastMessage.Suggestions = suggestions;
				lastMessage.Payload = payload;
				lastMessage.RawData = rawData;

				if (field != null)
				{
					lastMessage.Field = field;
				}
			}

			return messages;
		}
	}

	[DataContract]
	public class ConversateRequest
	{
		[DataMember(Name = "botId")]
		public string BotId;

		[DataMember(Name = "userId")]
		public string UserId;

		[DataMember(Name = "conversationId")]
		public string ConversationId;

		[DataMember(Name = "questionId")]
		public string QuestionId;

		[DataMember(Name = "optionType")]
		public string OptionType;

		[DataMember(Name = "optionConversationItemId")]
		public string OptionConversationItemId;

		[DataMember(Name = "command")]
		public string Command;

		[DataMember(Name = "currentUrl")]
		public string CurrentUrl;

		[DataMember(Name = "disableFieldHistory")]
		public bool DisableFieldHistory;

		[DataMember(Name = "applicationContext")]
		public string ApplicationContext;

		/// <summary>
		/// These defaults are sent unless the caller overwrites them.
		/// </summary>
		[DataMember(Name = "callType")]
		public string CallType = "standard";

		[DataMember(Name = "inputMode")]
		public string InputMode = "unknown";

		[DataMember(Name = "source")]
		public string Source = "dhi_landscape";

		[DataMember(Name = "sourceType")]
		public string SourceType = "web";

		[DataMember(Name = "wsBasePath")]
		public string wsBasePath;
	
		[DataMember(Name = "question_text")]
		public string QuestionText;
	}

	[DataContract]
	class ConversateResponse : Response
	{
		[DataMember(Name = "value")]
		public Conversate Value = null;
	}

	[DataContract]
	public class CreateResponse
	{
		[DataMember(Name = "input")]
		public string Text;

		[DataMember(Name = "output")]
		public string AudioUrl;

		[DataMember(Name = "success")]
		public bool Success;

		[DataMember(Name = "lipSyncData")]
		public LipSyncData LipSync;

		/// <summary>
		/// Each call starts a new group keyed to the current local time; Html keeps the raw text
		/// and Text gets its plain form before the audio data is added.
		/// </summary>
		public void FillBotMessage(string apiUrl, ref Message message)
		{
			DateTime localTime = Utility.GetLocalTime();
			message.GroupId = Utility.GetTimeStamp(localTime);
			message.GroupType = "";

			message.AnswerType = "";

			message.MySelf = false;
			message.History = false;
			message.Timestamp = localTime;

			message.Html = Text;
			message.Text = Utility.HtmlToPlainText(Text);
			AudioUtils.FillAudioData(apiUrl, ref message, AudioUrl, LipSync);
		}
	}

	/// <summary>
	/// MaxValuesToSelect arrives as a string and is parsed by ToBotMessages, which also defaults it
	/// to "1" when empty.
	/// </summary>
	[DataContract]
	public class FieldItem
	{
		[DataMember(Name = "fieldTypeString")]
		public string FieldType;

		[DataMember(Name = "maxValuesToSelect")]
		public string MaxValuesToSelect;

		[DataMember(Name = "name")]
		public string FieldName;

		[DataMember(Name = "customPicker")]
		public bool CustomPicker;

		[DataMember(Name = "showInFullscreen")]
		public bool ShowInFullscreen;
	}

	[DataContract]
	public class HistoryItem
	{
		[DataMember(Name = "questionId")]
		public string QuestionId;

		/// <summary>
		/// The service's botMessageId is stored as AnswerId.
		/// </summary>
		[DataMember(Name = "botMessageId")]
		public string AnswerId;

		[DataMember(Name = "conversationId")]
		public string ConversationId;

		[DataMember(Name = "conversationItemId")]
		public string ConversationItemId;

		[DataMember(Name = "botId")]
		public string BotId;

		[DataMember(Name = "date")]
		public string Date;

		[DataMember(Name = "userQuestion")]
		public string UserQuestion;

		[DataMember(Name = "questionText")]
		public string QuestionText;

		[DataMember(Name = "botMessageText")]
		public string BotMessageText;

		[DataMember(Name = "botMessageType")]
		public string BotMessageType;

		[DataMember(Name = "media")]
		public string Media;

		[DataMember(Name = "mediaType")]
		public string MediaType;

		[DataMember(Name = "formName")]
		public string FormName;

		[DataMember(Name = "fieldType")]
		public HistoryItemFieldType FieldType;

		[DataMember(Name = "options")]
		public List<HistoryItemOption> Options;

		[DataMember(Name = "rawData")]
		public string RawData;

		/// <summary>
		/// The group id and timestamp come from the server Date string rather than the local clock,
		/// and the message is flagged as history.
		/// </summary>
		public Message ToBotMessage()
		{
			Message message = new Message(BotId);

			message.GroupId = Utility.GetTimeStamp(Date);
			message.GroupType = BotMessageType;
			message.QuestionId = QuestionId;
			message.AnswerId = AnswerId;
			message.AnswerType = BotMessageType;
			message.ConversationId = ConversationId;
			message.ConversationItemId = ConversationItemId;
			message.Html = BotMessageText;
			message.Text = Utility.HtmlToPlainText(BotMessageText);
			message.MySelf = false;
			message.Timestamp = Utility.GetDateTime(Date);
			message.History = true;
			message.Media = Media;
			message.MediaType = MediaType;
			message.RawData = RawData;

			// Without a field type the options become NextQuestion suggestions with no command;
			// with one they become a form field with admissible, skip and end options, but no
			// suggested options or selection limit.
			if (FieldType == null)
			{
				if (Options != null)
				{
					message.Suggestions = new List<Message.SuggestionData>();

					int index = 1;
					foreach (HistoryItemOption option in Options)
					{
						if (option.OptionType == "NextQuestion")
						{
							Message.SuggestionData newOption = new Message.SuggestionData(option.OptionText, option.OptionId,
								option.OptionType, option.NextQuestionType, null);
							newOption.Number = index;
							newOption.ConversationItemId = ConversationItemId;
							message.Suggestions.Add(newOption);
							index++;
						}
					}
				}
			}
			else
			{
				message.Field = new Message.FormFieldData(FieldType.Name, FieldType.Type);
				if (Options != null)
				{
					message.Field.Options = new List<Message.FieldOption>();
					foreach (HistoryItemOption option in Options)
					{
						if (option.OptionType == "AdmissibleValue")
						{
							Message.FieldOption field = new Message.FieldOption(option.OptionText, option.OptionValue, option.Id, option.OptionType);
							message.Field.Options.Add(field);
						}

						if (option.OptionType == "SkipValue")
						{
							message.Field.SkipOption = new Message.FieldOption(option.OptionText, option.OptionValue,
								option.Id, option.OptionType);
						}

						if (option.OptionType == "EndValue")
						{
							message.Field.AbortOption = new Message.FieldOption(option.OptionText, option.OptionValue,
								option.Id, option.OptionType);
						}
					}
				}
			}

			return message;
		}

		/// <summary>
		/// Rebuilds the user's side of the same exchange with the same ids, date and group id as
		/// ToBotMessage, so both land in one group, but the text is UserQuestion, MySelf is true
		/// and no media or options are set.
		/// </summary>
		public Message ToUserMessage()
		{
			Message message = new Message(BotId);

			message.GroupId = Utility.GetTimeStamp(Date);
			message.GroupType = BotMessageType;
			message.QuestionId = QuestionId;
			message.AnswerId = AnswerId;
			message.AnswerType = BotMessageType;
			message.ConversationId = ConversationId;
			message.ConversationItemId = ConversationItemId;
			message.Html = UserQuestion;
			message.Text = Utility.HtmlToPlainText(UserQuestion);
			message.MySelf = true;
			message.Timestamp = Utility.GetDateTime(Date);
			message.History = true;

			return message;
		}
	}

	[DataContract]
	public class HistoryItemFieldType
	{
		[DataMember(Name = "name")]
		public string Name;

		[DataMember(Name = "type")]
		public string Type;
	}

	[DataContract]
	public class HistoryItemOption
	{
		[DataMember(Name = "optionType")]
		public string OptionType;

		[DataMember(Name = "optionText")]
		public string OptionText;

		[DataMember(Name = "optionValue")]
		public string OptionValue;

		[DataMember(Name = "nextQuestionType")]
		public string NextQuestionType;

		[DataMember(Name = "id")]
		public string Id;

		[DataMember(Name = "optionId")]
		public string OptionId;
	}

	[DataContract]
	class HistoryResponse : Response
	{
		[DataMember(Name = "value")]
		public List<HistoryItem> Value = null;
	}

	/// <summary>
	/// Speech timing returned with audio; AudioUtils.FillAudioData receives it alongside the audio
	/// URL.
	/// </summary>
	[DataContract]
	public class LipSyncData
	{
		[DataMember(Name = "model_id")]
		public string ModelId;

		[DataMember(Name = "version")]
		public string Version;

		[DataMember(Name = "execution_time")]
		public string ExecutionTime;

		[DataMember(Name = "timestamps")]
		public List<LipsSyncTimestamps> Timestamps = null;
	}

	[DataContract]
	public class LipsSyncTimestamps
	{
		[DataMember(Name = "start")]
		public Double Start;

		[DataMember(Name = "end")]
		public Double End;

		[DataMember(Name = "value")]
		public string Value;
	}

	[DataContract]
	public class OptionItem
	{
		[DataMember(Name = "optionText")]
		public string OptionText;

		[DataMember(Name = "optionValue")]
		public string OptionValue;

		[DataMember(Name = "optionId")]
		public string OptionId;

		[DataMember(Name = "optionType")]
		public string OptionType;

		[DataMember(Name = "nextQuestionType")]
		public string NextQuestionType;

		[DataMember(Name = "command")]
		public string Command;

		[DataMember(Name = "suggestionType")]
		public string SuggestionType;

		[DataMember(Name = "id")]
		public string Id;
	}

	/// <summary>
	/// Common envelope fields; BotInfoResponse, ConversateResponse and HistoryResponse derive from
	/// it and add their payload under value.
	/// </summary>
	[DataContract]
	class Response
	{
		[DataMember(Name = "message")]
		public string Message = null;

		[DataMember(Name = "responseType")]
		public string ResponseType = null;

		[DataMember(Name = "serverTime")]
		public string ServerTime = null;
	}

	/// <summary>
	/// One spoken part of an answer; ToBotMessages turns each into its own message, using PlainText
	/// as is rather than converting HtmlText.
	/// </summary>
	[DataContract]
	public class TTSAnswerItem
	{
		[DataMember(Name = "htmlText")]
		public string HtmlText;

		[DataMember(Name = "plainText")]
		public string PlainText;

		[DataMember(Name = "audioUrl")]
		public string AudioUrl;

		[DataMember(Name = "ssmlText")]
		public string SsmlText;

		[DataMember(Name = "lipSyncData")]
		public LipSyncData LipSync;
	}

	[DataContract]
	public class TTSResponse
	{
		[DataMember(Name = "success")]
		public bool Success;

		[DataMember(Name = "input")]
		public string Text;

		[DataMember(Name = "output")]
		public string AudioUrl;

		[DataMember(Name = "lipSyncData")]
		public LipSyncData LipSync;

		/// <summary>
		/// Same as CreateResponse.FillBotMessage except that a null Text leaves Html as an empty
		/// string.
		/// </summary>
		public void FillBotMessage(string apiUrl, ref Message message)
		{
			DateTime localTime = Utility.GetLocalTime();
			message.GroupId = Utility.GetTimeStamp(localTime);
			message.GroupType = "";

			message.AnswerType = "";

			message.MySelf = false;
			message.History = false;
			message.Timestamp = localTime;
			message.Text = Utility.HtmlToPlainText(Text);
			message.Html = Text ?? "";

			AudioUtils.FillAudioData(apiUrl, ref message, AudioUrl, LipSync);
		}
	}
}
