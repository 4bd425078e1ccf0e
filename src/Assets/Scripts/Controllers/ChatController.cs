/*
 * Keeps a capped list of team chat lines for the chat popup and publishes it to the UI data
 * context. The constructor wires the popup's buttons and input field and subscribes to incoming
 * team chat messages. Each live message is appended straight away. Opening the popup replaces the
 * whole list with the server's chat history, which is filtered, normalised and sorted by time.
 * Typed text is buffered through the field's change listener until the send button posts it and
 * clears the field.
 */
namespace BrataRen.MergeKingdom.Controllers
{
	using BrataRen.Framework.Services;
	using BrataRen.Framework.GUI;
	using BrataRen.Framework.Services.GameBackend;
	using BrataRen.MergeKingdom.Data;
	using BrataRen.MergeKingdom.Tracker;
	using GameSparks.Api.Messages;
	using GameSparks.Core;
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	
	using UnityEngine.Events;
	
	/// <summary>
	/// Shape of the chat history JSON; only the messages array is read.
	/// </summary>
	public class ChatData
	{
		public List<ChatMessageData> messages = new List<ChatMessageData>();
	}
	
	public class ChatMessageData
	{
		public string who;
		public string message;
		/// <summary>
		/// Sort key for the list: history entries are read as Unix milliseconds, while live entries
		/// get UTC ticks.
		/// </summary>
		public double when;
		/// <summary>
		/// Display string such as "9:05" or "14:07", filled in here rather than by the server.
		/// </summary>
		public string time;
	}
	
	public class ChatController : IDraneDexController
	{
		private DraneDex draneDex;
		private DraneDexPanelView panelView;
		private List<ChatMessageData> chatMessages = new List<ChatMessageData>();
		private PersistenceManager persistenceManager;

		/// <summary>
		/// Latest text from the input field, already cut to 150 characters by SetMessage.
		/// </summary>
		private string message;
		
		public ChatController (PersistenceManager persistenceManager)
		{
			this.persistenceManager = persistenceManager;
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			
			// Static subscription, so live messages arrive whether or not the popup is open.
			TeamChatMessage.Listener += OnReceivedTeamChatMessage;
			
			panelView = draneDex.GetPanelView("chat_popup");
			panelView.AssignController(this);
			panelView.GetView<DraneDexButtonView>("b_close").AddListener(ClosePanel);
			// The chat tab is the current panel, so pressing it just closes the popup.
			panelView.GetView<DraneDexButtonView>("chat").AddListener(ClosePanel);
			panelView.GetView<DraneDexButtonView>("leaderboard").AddListener(OpenLeaderboardPanel);
			panelView.GetView<DraneDexButtonView>("combat").AddListener(OpenCombatLog);
			panelView.GetView<DraneDexButtonView>("send").AddListener(SendMessage);
			panelView.GetView<DraneDexButtonView>("team_combat_log").AddListener(OpenTeamCombatLog);
			panelView.GetView<DraneDexRectView>("inputField").GetComponent<InputField>().onValueChanged.AddListener(SetMessage);
		}
		
		private void OnReceivedTeamChatMessage(TeamChatMessage data)
		{
			ChatMessageData message = new ChatMessageData();
			message.who = data.Who;
			// Names over 10 characters are cut, so "Adventurer01" becomes "Adventurer".
			if (message.who.Length > 10)
			{
				message.who = message.who.Substring(0, 10);
			}
			
			message.message = data.Message;
			DateTime dt = DateTime.Now;
			string time = "";
			// Hour has no padding and minute is padded to two digits: 9:05 gives "9:05".
			time += string.Format("{0:D1}:", dt.Hour);
			time += string.Format("{0:D2}", dt.Minute);
			message.time = time;
			
			message.when = DateTime.UtcNow.Ticks;
			// Once the list holds 50 or more entries, the oldest is dropped before the new one is
			// added.
			if (chatMessages.Count >= 50)
			{
				chatMessages.RemoveAt(0);
			}
			
			chatMessages.Add(message);
			// Raises the unread flag; OnAppear and OnDisappear clear it again.
			UIDataContext.instance.SetValue("game.ui.chat.new_items", true, false);
			DisplayChat();
		}
		
		private void ClosePanel()
		{
			draneDex.ClosePanelView("chat_popup");
		}
		
		private void OpenLeaderboardPanel()
		{
			ClosePanel();
			draneDex.OpenPanelView("leaderboard_popup", false);
		}
		
		private void OpenCombatLog()
		{
			ClosePanel();
			draneDex.OpenPanelView("inbox_popup", false);
		}
		
		public void OpenTeamCombatLog()
		{
			ClosePanel();
			draneDex.OpenPanelView("team_combat_log", false);
		}
		
		public override void OnRefresh()
		{
		}	
		
		public override void OnAppear()
		{
			UIDataContext.instance.SetValue("game.ui.chat.new_items", false, false);
			// Each opening refetches history, so live entries held since the last load are
			// replaced by the server copy.
			LoadChatHistory();
		}
		
		public override void OnDisappear()
		{
			UIDataContext.instance.SetValue("game.ui.chat.new_items", false, false);
		}

		public override void OnApplicationPause(bool pauseStatus)
		{
		}
		
		private void DisplayChat()
		{
			// Boxes each entry as object for the context loader and stores the returned list path
			// under game.ui.chat.items, where the view binds to it.
			string listPath = UIDataContext.LoadObjectListIntoContext(chatMessages.ConvertAll(item =>
			{
				return (object) item;
			}), "game.ui.chat.items_list");
			
			UIDataContext.instance.SetValue("game.ui.chat.items", listPath, false);
		}
		
		private void SetMessage(string message)
		{
			this.message = message;
			// Input longer than 150 characters is cut, so a 200-character paste keeps its first
			// 150.
			if (this.message.Length > 150)
			{
				this.message = this.message.Substring(0, 150);
			}
		}
		
		private void SendMessage()
		{
			if (!string.IsNullOrEmpty(message))
			{
				if (MergeKingdomUtils.ContainsInvalidCharacter(message))
				{
					// Writing to the field fires its change listener, so message is cleared
					// afterwards to keep the warning text from being sent.
					panelView.GetView<DraneDexRectView>("inputField").GetComponent<InputField>().text = "Invalid characters";
					message = "";
					return;
				}
				RemoteMessageController.SendGlobalChatMessage(this.message, (gsData) => 
				{
					Debug.Log("Send chat message success " + this.message);					
				}, (exception) => 
				{
					Debug.Log("Send chat message fail: " + exception.Message);	
				});
				
				message = "";
				// Clearing the field also passes an empty string through SetMessage.
				panelView.GetView<DraneDexRectView>("inputField").GetComponent<InputField>().text = "";
			}
		}

		private List<ChatMessageData> FilterChatMessages(List<ChatMessageData> chatMessageData)
		{
			int index = chatMessageData.Count;

			// Walks from the end so that RemoveAt does not shift entries that are still to be
			// checked.
			while(index-- > 0)
			{
				var message = chatMessageData[index];
				if(MergeKingdomUtils.ContainsInvalidCharacter(message.message) || MergeKingdomUtils.ContainsInvalidCharacter(message.who))
					chatMessageData.RemoveAt(index);
			}

			return chatMessageData;
		}

		private void LoadChatHistory()
		{
			RemoteMessageController.GetGlobalChatHistory((gsData) => 
			{
				chatMessages = JsonConvert.DeserializeObject<ChatData>(gsData.JSON).messages;
				// A reply without a messages array leaves an empty list rather than null.
				if (chatMessages == null)
				{
					chatMessages = new List<ChatMessageData>();
				}

				chatMessages = FilterChatMessages(chatMessages);

				foreach (ChatMessageData message in chatMessages)
				{
					if (message.who.Length > 10)
					{
						message.who = message.who.Substring(0, 10);
					}
					
					// when is read as milliseconds since 1970-01-01; 3600000 gives 1:00.
					DateTime d = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(Convert.ToDouble(message.when));
					string time = "";
					time += string.Format("{0:D1}:", d.Hour);
					time += string.Format("{0:D2}", d.Minute);
					message.time = time;
				}
				// Sorted oldest first by when, so the newest line is last.
				chatMessages.Sort( (ChatMessageData c1, ChatMessageData c2) => 
				{
					return c1.when.CompareTo(c2.when);
				});
				string playerID = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
				MultiplayerTracker.Chat(playerID, "global");
				
				DisplayChat();
			}, (exception) => 
			{
				Debug.LogError(exception.Message);
			});
		}
	}
}
