/*
 * Lazily created singleton. It loads the player model's skeleton and requests the initial avatar.
 * When the model's equip-done event fires for the first time, it builds a TTS agent, an animation
 * sequence and five named states. Execute hands a command to the state whose Name matches. Every
 * state reports back through OnExecuteComplete, which calls the caller's stored callback. Before
 * that first initialisation, or when args is null, Execute finishes at once and logs an error.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
namespace Scripts.Hotfix
{
	public class Player3DController
	{
		private static Player3DController _instance;
		AppProxy appProxy;
		Player3DProxyInClass player3dProxy;
		Player3DModel playerModel;
		public PlayerTTSAgent ttsAgent;
		Action onCompleteExternal;
		public PlayerAnimationSequence animationSequence;

		/// <summary>
		/// Text of the last command, used only in log lines.
		/// </summary>
		private string curCmd = "";

		bool isModelInitialized;
		Player3DState currentState;
		List<Player3DState> playerStateList = new List<Player3DState>();
		public Player3DModel PlayerModel
		{
			get
			{
				return playerModel;
			}
		}
		/// <summary>
		/// Created on first access. Destroy clears it, so the next access builds a new controller
		/// and model.
		/// </summary>
		public static Player3DController Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Player3DController();
				}
				return _instance;
			}
		}
		public Player3DController()
		{
			LogInternal("Player3DController new ");
			player3dProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxyInClass") as Player3DProxyInClass;
			appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
			playerModel = new Player3DModel();
			playerModel.LoadSkeleton();

			playerModel.OnEquipDone += OnModelInit;

			player3dProxy.GetInitAvatar();
		}
		public void OnModelInit()
		{
			// The flag makes repeated equip events build the agents and states only once.
			if (!isModelInitialized)
			{
				LogInternal("OnModelInit");
				isModelInitialized = true;
				ttsAgent = new PlayerTTSAgent(playerModel);
				animationSequence = new PlayerAnimationSequence(playerModel.gameObject.GetComponent<Animator>());
				CreateStateInstance();
			}
		}


		/// <summary>
		/// Before init, or with null args, onComplete is stored and fired at once.
		/// </summary>
		public void Execute(string cmd, string[] args, Action onComplete)
		{
			// A null args is joined as an empty array, so cmd "speak" with args {"a","b"} gives
			// "Execute cmd=speak args=a-b".
			curCmd = "Execute cmd="+cmd + " args=" + String.Join('-', args ?? Array.Empty<string>());
			LogInternal(curCmd);
			if (isModelInitialized && args != null)
			{
				onCompleteExternal = onComplete;

				// Clears the handlers that an earlier state registered so they cannot fire during
				// the new command.
				ttsAgent.onAudioStart = null;
				ttsAgent.onAudioComplete = null;
				animationSequence.OnCompleteCallback = null;

				// If no state matches, nothing runs, onComplete is not called here, and
				// currentState becomes null.
				Player3DState doState = playerStateList.FirstOrDefault(s => s.Name == cmd);
				doState?.OnEnter(args);
				currentState = doState;
			}
			else
			{
				onCompleteExternal = onComplete;
				OnExecuteComplete();
				LogInternal(string.Format("Execute isModelInitialized={0}",isModelInitialized), error:true);
			}
		}

		public void CreateStateInstance()
		{
			try
			{
				Player3DState_Speak speak = new Player3DState_Speak();
				Player3DState_Change change = new Player3DState_Change();
				Player3DState_Language language = new Player3DState_Language();
				PlayerState3D_Skill skill = new PlayerState3D_Skill();
                PlayerState3D_Name playerName = new PlayerState3D_Name();
				
				// Clearing first means a repeated call cannot add duplicate states.
				playerStateList.Clear();
				playerStateList.Add(speak);
				playerStateList.Add(change);
				playerStateList.Add(language);
				playerStateList.Add(skill);
				playerStateList.Add(playerName);

				foreach (var state in playerStateList)
				{
					// Every state completes through the same handler, which calls whatever
					// callback Execute stored last.
					state.OnComplete = OnExecuteComplete;
				}
				LogInternal("CreateStateInstance done");
			}
			catch (Exception ex)
			{
				LogInternal(ex.ToString(),error:true);
			}
		}
		private void OnExecuteComplete()
		{
			LogInternal("OnExecuteComplete curCmd="+curCmd);
			onCompleteExternal?.Invoke();
		}
		/// <summary>
		/// ttsAgent and animationSequence are set only in OnModelInit, so this needs the model to
		/// be initialised.
		/// </summary>
		public void StopRun()
		{
			LogInternal("StopRun curCmd="+curCmd);
			currentState?.Stop();
			ttsAgent.StopSpeak();
			animationSequence.StopNow();
		}
		public void Destroy()
		{
			animationSequence?.OnDestroy();
			animationSequence = null;


			playerModel.Destroy(true);
            playerModel = null;
			ttsAgent?.Dispose();
			// Clearing the static lets Instance create a new controller later.
			_instance = null;
		}

		private void LogInternal(string msg, bool error = false)
		{
			if(error == false)
			{
				Log.Debug($"[Player3DController] {msg} {Time.time}");
			}
			else
			{
				Log.Error($"[Player3DController] {msg} {Time.time}");
			}
		}
	}
}
