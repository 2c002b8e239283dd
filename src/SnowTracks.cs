/*
 * FollowRounded snaps an object to its target's x and z on a grid of size steps. SnowTracks
 * records track points for the car wheels and the guy on every second physics step, plus static
 * depressions reported each frame. FrameUpdate turns each point into pixel coordinates around this
 * object, passes the points within a 16-pixel margin to R.spr, then calls R.Display. Init must run
 * before FixedUpdate or FrameUpdate, because it creates both lists.
 */
using System.Collections.Generic;
using UnityEngine;


public class FollowRounded : MonoBehaviour
{
	public Transform target;
	public float steps = 0.25f;

	void Start ()
	{

	}

	void LateUpdate()
	{
		Vector3 pos = target.position;
		// Example with steps 0.25: x 1.37 becomes 5.48, rounds to 5, then divides back to 1.25.
		// The y value is left unchanged.
		pos.x = Mathf.Round(pos.x * (1f/steps)) / (1f/steps);
		pos.z = Mathf.Round(pos.z * (1f/steps)) / (1f/steps);
		transform.position = pos;
	}
}

public class SnowTracks : MonoBehaviour, IMiniRenderable
{
	MiniRenderer R;
	public sCarController car;
	public Transform guy;
	List<Vector3> positions;
	List<Vector3> staticPositions;
	Vector3[] wheelPositions;
	Vector3 guyPosition;
	public Terrain terrain;
	public Material mat;
	public Texture splatMap;
	public int maxPositions = 4000;
	public float diameter = 20f;

	void Start ()
	{
		MeshRenderer mr = GetComponentInChildren<MeshRenderer>();
		mat = mr.material;
		mat.SetTexture("_TerrainHeightMap", terrain.terrainData.heightmapTexture);
		mat.SetTexture("_TerrainSplat", splatMap);

		wheelPositions = new Vector3[4];
	}

	public void Init(MiniRenderer R)
	{
		this.R = R;
		positions = new List<Vector3>();
		staticPositions = new List<Vector3>();
		mat.SetTexture("_HeightMap", R.rt);
	}

	void Update()
	{
		mat.SetVector("_HeightMapPosition", transform.position);
	}

	int stepCount = 0;
	void FixedUpdate()
	{
		// Tracks are added only on every second FixedUpdate.
		stepCount++;
		if(stepCount == 2)
		{
			AddSnowTracks();
			stepCount = 0;
		}
	}

	public void FrameUpdate()
	{
		for(int i = positions.Count - 1; i >= 0; i--)
		{
			// position on texture
			Vector2 texturePosition = WorldToTexturePosition(positions[i]);
			texturePosition += new Vector2(R.width/2, R.height/2);

			// draw
			if(texturePosition.x > -16 && texturePosition.x < R.width + 16 && texturePosition.y > -16 && texturePosition.y < R.height + 16)
			{
				// Guy points are stored with y 0 and get the 16-pixel sprite. Wheel points are
				// stored with y 2 and get the 32-pixel sprite.
				if(positions[i].y < 1f)
				{
					R.spr(96, 0, texturePosition.x - 8, texturePosition.y - 8, 16, 16);
				} else
				{
					R.spr(48, 0, texturePosition.x - 16, texturePosition.y - 16, 32, 32);
				}
			}
		}

		while(positions.Count > maxPositions)
		{
			// The two oldest points are dropped per pass, so a count of maxPositions+1 ends at
			// maxPositions-1.
			positions.Remove(positions[0]);
			positions.Remove(positions[0]);
		}

			for(int i = staticPositions.Count - 1; i >= 0; i--)
			{
				// position on texture
				Vector2 texturePosition = WorldToTexturePosition(staticPositions[i]);
				texturePosition += new Vector2(R.width/2, R.height/2);

				// draw
				if(texturePosition.x > -16 && texturePosition.x < R.width + 16 && texturePosition.y > -16 && texturePosition.y < R.height + 16)
				{
					R.spr(48, 0, texturePosition.x - 16, texturePosition.y - 16, 32, 32);
				}
			}
			// Static points last one frame, so their sources must report again every frame.
			staticPositions.Clear();

		R.Display();
	}

	private void AddSnowTracks()
	{
		List<int> indexes = new List<int>(){0, 1, 2, 3};

		for(int i = 0; i < 4; i++)
		{
			// Wheels are visited in a random order, each exactly once.
			int thisWheelIndex = indexes[Random.Range(0, indexes.Count)];
			indexes.Remove(thisWheelIndex);

			// A wheel adds a point only when its suspension offset exceeds 0.01 and it has moved
			// more than 0.05 since its last recorded point.
			if(car.wheels[thisWheelIndex].suspention.offset > 0.01 && Vector3.Distance(car.wheels[thisWheelIndex].view.position, wheelPositions[thisWheelIndex]) > 0.05f)
			{
				Vector3 pos = car.wheels[thisWheelIndex].view.position;
				pos.y = 2f;
				positions.Add(pos);
				wheelPositions[thisWheelIndex] = car.wheels[thisWheelIndex].view.position;
			}
		}

		if(car.GuyActive && Vector3.Distance(guy.position, guyPosition) > 0.1f)
		{
			Vector3 pos = guy.position;
			pos.y = 0f;
			positions.Add(pos);
			guyPosition = guy.position;
		}
	}

	public void AddDepression(Vector3 point, int size)
	{
		// A point is kept only within 0.5 of the sampled terrain height; size is not used.
		if(Mathf.Abs(sTerrainHeightSampler.Sample(point) - point.y) < 0.5f)
		{
			staticPositions.Add(point);
		}
	}

	private Vector2 WorldToTexturePosition(Vector3 pos)
	{
		Vector3 newPos = pos - transform.position;
		// Example: width 128 and diameter 20 give 6.4 pixels per unit; x is mirrored.
		float pixelsPerUnit = R.width / diameter;
		return new Vector2(-newPos.x, newPos.z) * pixelsPerUnit;
	}

}
