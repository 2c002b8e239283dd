/*
 * Lays out a window's files in a four-column grid, draws them, and lets the user click one to open
 * a viewer window or drag one to move it, with the viewer drawn on top. FrameUpdate has to run
 * before DrawFiles, because it copies the window's renderer and program into the fields and into
 * every file. While a file is held or a viewer is open, no file takes clicks or drags.
 */
using System.Collections.Generic;
using UnityEngine;

public class MailDisplay : MonoBehaviour
{
	private MiniRenderer R;
	private DesktopDotExe M;

	public List<DesktopDotExe.File> files;
	DesktopDotExe.WindowView windowViewer;
	
	private DesktopDotExe.File heldFile;
	
	int TILE_WIDTH = 48;
	private AudioSource source;
	
	private void Awake()
	{
		files = new List<DesktopDotExe.File>();
	}

	private void Start()
	{
		source = GetComponentInParent<AudioSource>();
	}

	public void FrameUpdate(DesktopDotExe.WindowView view)
	{
		M = view.M;
		R = view.R;
		var rect = new Rect(view.position * 8, view.size * 8);

		for (int i = 0; i < files.Count; i++)
		{
			files[i].R = R;
			files[i].M = M;
		}

		if (view.kill && windowViewer != null)
		{
			windowViewer.Kill();
		}

		DrawFiles(rect);
	}

	public void BackButtonPressed()
	{
		if (windowViewer != null)
		{
			windowViewer.Kill();
			M.SendMessage("InterruptBackButton", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void DrawFiles(Rect rect)
	{
		for (int i = 0; i < files.Count; i++)
		{
			Vector2 offset = M.PixelsToTiles(rect.position);
			// Columns are 1.33 tiles apart with a 0.4-tile margin. For example, index 5 gets
			// column 1 and row 1, so x is 1.73 and y is 1, plus the window offset.
			float x = (i % 4) * 1.33f + (0.4f) + offset.x;
			float y = (i / 4) * 1  + offset.y;
			
			files[i].position = new Vector2(x, y);
		}
		
		M.mouseIcon = 112;
		for (int i = files.Count - 1; i >= 0 ; i--)
		{
			int index = i;
			// For two of every four seconds the index is mirrored, so the draw and click order
			// flips.
			if (Time.time % 4 > 2)
			{
				index = files.Count - 1 - index;
			}
			
			if (files[index].visible == false) continue;
			
			files[index].Draw();
			
			if (heldFile == null && windowViewer == null)
			{
				if (files[index].DoClick(out var newWindow))
				{
					if (newWindow != null)
					{
						windowViewer = newWindow;
					}
					// Files that the loop has not yet reached are neither drawn nor checked for
					// the rest of this frame.
					break;
				}
				else
				{
					if (M.drag)
					{
						files[index].DoDrag(files, out var grabbedFile);
						
						if (grabbedFile != null)
						{
							heldFile = grabbedFile;
						}
					}
				}
			}
		}

		if (heldFile != null && windowViewer == null)
		{
			M.mouseIcon = 160;
			heldFile.Draw();
			// The target is the mouse minus half a tile width, 24 pixels each way. The file eases
			// toward it at a rate scaled by unscaled frame time.
			var targetPosition = M.mouse - new Vector2(TILE_WIDTH/2, TILE_WIDTH/2);
			
			heldFile.position = Vector2.Lerp(heldFile.position, M.PixelsToTiles(targetPosition), Time.unscaledDeltaTime * 16);
			
			if (M.mouseButtonUp)
			{
				// Releasing the button appends the held file to the end of the list, which is its
				// last grid slot.
				files.Add(heldFile);
				heldFile = null;
			}
		}

		if (windowViewer != null)
		{
			// Unless the viewer is closing, its left edge sits at tile 4, which is 20 minus half
			// of 32.
			windowViewer.size = new Vector2(32, 25);
			if (!windowViewer.kill)
				windowViewer.targetPosition = new Vector2(20 - windowViewer.size.x / 2, 3);
			
			windowViewer.Draw(out var killWindow);
			if (killWindow)
			{
				// Dropping the reference once the viewer finishes closing lets the files take
				// clicks again.
				windowViewer = null;
			}
		}
	}
}
