/*
 * Exercises game services, analytics and ads through their supervisors. Start creates and prepares
 * the game service supervisor and creates the analytics and ad supervisors. The public methods
 * forward to these supervisors, and the GUI shows the sign-in state each frame. After a successful
 * sign-in, a coroutine shows the local user's name and then the profile image once it has arrived.
 */
using Telreto;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD;
using UnityEngine;

public class GPGSTest : MonoBehaviour {

	public GameServiceSupervisor manager;
	public UnityEngine.UI.RawImage _profileImage;
	public UnityEngine.UI.Text _stateText;
	public UnityEngine.UI.Text _gpgsDataText;
	
	public byte[] gpgsArray;

	void Start()
	{
		manager = Telreto.StaticSingleton<Telreto.ProjectD.Content.Supervisor.GameServiceSupervisor>.CreateInstance();
		manager.TryPrepare();

		Telreto.ProjectD.BehaviourSingleton<GoogleAnalyticsSupervisor>.CreateInstance();
		Telreto.ProjectD.BehaviourSingleton<AdSupervisor>.CreateInstance();
	}
	
	void OnGUI()
	{
		ShowGPGSStatus();
	}
	
	private System.Collections.IEnumerator _AsyncLocalUserLoad()
	{
		_stateText.text = manager.LocalUser.userName + " Img Load";
		// Polls once per frame until the image is set; if it never arrives, the coroutine keeps
		// waiting.
		for (;manager.LocalUser.image == null;)
		{
			yield return null;
		}

		_profileImage.texture = manager.LocalUser.image;
		_stateText.text = manager.LocalUser.userName;
	}

	private bool LayoutButton (string name, float width, float height)
	{
		return GUILayout.Button (name, GUILayout.Width (width), GUILayout.Height (height));
	}

	private void ShowGPGSStatus ()
	{
		GUILayout.Box("AUTHED : " + manager.Authenticated);
	}

	public void Signin()
	{
		// The callback gets the sign-in result: success loads the profile, and failure clears the
		// image and shows a failure text.
		manager.SignIn((result) =>
		{
			if (true == result)
			{
				StartCoroutine(_AsyncLocalUserLoad());	
			}
			else
			{
				_profileImage.texture = null;
				_stateText.text = "SIGNIN_FAILED";
			}
		});
	}

	public void Signout()
	{
		manager.SignOut();
		// Clears what a sign-in put on screen so no stale profile remains.
		_profileImage.texture = null;
		_stateText.text = string.Empty;
	}

	public void LeaderBoard()
	{
		manager.ShowAllLeaderboards();
	}

	public void DefaultLeaderBoard()
	{
		manager.ShowAllLeaderboards();
	}

	public void ShowAchievement()
	{
		manager.ShowAchievement();
	}

	public void UpdateAchievement()
	{
		manager.IncrementAchievement("YOUR_INCREMENT_ACHIEVEMENT_ID", 1.0f);
	}

	public void UnlockAchievement()
	{
		manager.UnlockAchievement("YOUR_UNLOCK_ACHIEVEMENT_ID");
	}

	public void PrepareAd()
	{
	}

	public void SaveValue()
	{
	}

	public void LoadValue()
	{
	}

	public void StartSession()
	{
		BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.StartSession();
	}

	public void LogEvent()
	{
		BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.AdPurchase("test","test");
	}
	
	public void LogScreen()
	{
		BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.TeamViewOpen();
	}

	public void StopSession()
	{
		BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.StopSession();
	}
}
