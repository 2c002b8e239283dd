/*
 * Turns configured mail entries into desktop files once their activation objects are active, and
 * keeps each mail's delivery state in the save system under "deliveryMail" plus its name. Start
 * first restores mail that has a saved state, then delivers silently any mail whose activation is
 * already active. After that, Update checks every three seconds and delivers at most one newly
 * active mail, with a HUD notification. Each delivered entry is removed from the mail list. Each
 * new file goes into both this manager's list and the mail display's list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MailManager : MonoBehaviour
{
	/// <summary>
	/// A newer manager destroys the previous instance's game object, so the static field points at
	/// the latest one.
	/// </summary>
	public static MailManager instance;
	
	[System.Serializable]
	public class Mail
	{
		public string name;

		[TextArea(2, 10)]
		public string text;
		
		public GameObject activation;
	}


	public AudioClip paperSound;

	public List<Mail> mail;
	
	public List<DesktopDotExe.File> files;

	private sHUD hud;
	private DesktopDotExe desktop;
	private DesktopDotExe.Folder trash;

	private MailDisplay display;

	private void Awake()
	{
		if (instance != null)
		{
			Destroy(instance.gameObject);
		}
		instance = this;
	}

	void Start()
	{
		hud = FindFirstObjectByType<sHUD>();
		desktop = FindFirstObjectByType<DesktopDotExe>();
		trash = desktop.trash;
		display = FindFirstObjectByType<MailDisplay>();

		LoadMail();
		timer = Time.time;

		// The loop runs backward because AddMail removes the entry from the list.
		for (int i = mail.Count - 1; i >= 0; i--)
		{
			var m = mail[i];
			if (m.activation.activeInHierarchy)
			{
				AddMail(m, false);
			}
		}
	}

	private float timer;
	
	private void Update()
	{
		// While paused, each file's state is written: 1 for an envelope, 2 for a text file, and 3
		// when it sits in the trash folder, which overrides the other two.
		if (PauseSystem.paused)
		{
			foreach (var file in files)
			{
				int type = 1; //inbox
				if (file.type == DesktopDotExe.FileType.txt) type = 2;
				
				if (trash.files.Contains(file)) type = 3; //from trash
				
				sSaveSystem.SetInt("deliveryMail" + file.name, type);
			}
		}
		
		// Delivery checks are throttled to one every three seconds.
		if (Time.time - timer > 3)
		{
			timer = Time.time;
		}
		else
		{
			return;
		}
		
		// The loop walks a copy because AddMail removes from mail. Returning after one delivery
		// spreads the notifications over later checks.
		foreach (var m in new List<Mail>(mail))
		{
			if (m.activation.activeInHierarchy)
			{
				AddMail(m, true);

				return;
			}
		}

	}

	public static void EnableByName(string name)
	{
		for (int i = 0; i < instance.mail.Count; i++)
		{
			var mail = instance.mail[i];
			if (mail.name == name)
			{
				mail.activation.SetActive(true);
				
			}
		}
	}
	
	private void AddMail(Mail m, bool doNotification)
	{
		// State 0 means the mail was never delivered, so it becomes an envelope with HUD and
		// desktop notifications. States 1 and 2 restore it silently as an envelope or a text file.
		// Any other state, such as 3 for trashed, creates no file, but the entry is still removed.
		int savedState = sSaveSystem.GetInt("deliveryMail" + m.name, 0);

		if (savedState == 0)
		{
			MailToFile(m, DesktopDotExe.FileType.env, display.files);
			
			if (doNotification)
			{
				hud.NewMail(m.name);
			}

			desktop.SetNotification("mail");
		}
		else if (savedState == 1)
		{
			MailToFile(m, DesktopDotExe.FileType.env, display.files);
		}
		else if (savedState == 2)
		{
			MailToFile(m, DesktopDotExe.FileType.txt, display.files);
		}
		
		mail.Remove(m);
	}

	private void MailToFile(Mail mail, DesktopDotExe.FileType type, List<DesktopDotExe.File> fileList)
	{
		var f = new DesktopDotExe.File(desktop.R,desktop);
		f.name = mail.name;
		f.data = mail.text;
		f.type = type;
		if (type == DesktopDotExe.FileType.env)
		{
			f.icon = 3;
			f.iconHover = 4;
			f.cantFolder = true;
		}
		else if (type == DesktopDotExe.FileType.txt)
		{
			f.icon = 2;
			f.iconHover = 9;
			f.cantFolder = false;
		}
		
		// Files appear near tile (2.75, 2), shifted by up to one tile in a random direction.
		f.position = new Vector2(2.75f, 2f) + UnityEngine.Random.insideUnitCircle;
		f.openSound = paperSound;
		
		files.Add(f);
		fileList.Add(f);
	}

	public void ResetMail()
	{
		for (int i = 0; i < mail.Count; i++)
		{
			var m = mail[i];

			// Only entries still in the mail list have their saved state cleared. These are the
			// ones not yet delivered this session.
			sSaveSystem.DeleteKey("deliveryMail" + m.name);
		}
	}

	public void LoadMail()
	{
		for (int i = mail.Count - 1; i >= 0; i--)
		{
			var m = mail[i];
			if (sSaveSystem.GetInt("deliveryMail" + m.name, 0) > 0)
			{
				AddMail(m, false);
			}
		}
	}
}
