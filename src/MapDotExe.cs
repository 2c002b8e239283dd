/*
 * Feeds a minimap panel. Setup caches the sky object's weather and day-night components and fixes
 * the map origin. Each Draw then projects the car and destination node positions through
 * WorldToMapPoint, adds a time-based bob, and passes the results to R.spr, followed by a weather
 * glyph, a temperature string and a 12-hour clock passed to R.spr and R.put.
 */
using TMPro;
using UnityEngine;

public class MapDotExe : ScreenProgram
{
	public sPathFinder navigation;
	public GameObject sky;
    sWeatherSystem weather;
    sDayNightCycle dayNightCycle;

	public override void Setup()
	{
		mouseIcon = 144;
		mapPosition = new Vector2(R.width - 256f - 16f + 4f, 16f);
        weather = sky.GetComponent<sWeatherSystem>();
        dayNightCycle = sky.GetComponent<sDayNightCycle>();
	}

	public override void Resume()
	{
		
	}

	private Vector2 mapPosition;
	public override void Draw()
	{
		R.spr(0f, 64f, mapPosition.x, mapPosition.y, 256f, 192f);

		Vector2 pos = WorldToMapPoint(navigation.car.transform.position);
		bool flip = Vector3.Dot(navigation.car.transform.forward, Vector3.right) < 0f;
		R.spr(0f, 32f, (int)pos.x - 8, (int)pos.y - 7 - Mathf.Sin(Time.unscaledTime * 32f) * 0.5f, 16f, 16f, flip);

		pos = WorldToMapPoint(navigation.dest.transform.position);
		R.spr(16f, 32f, (int)pos.x - 6, (int)pos.y - 12 - Mathf.Sin(Time.unscaledTime * 4f) * 2f, 11f, 12f);
	
        DrawWeather();

        R.put(GetTime(), 10, 60);
    }
	
	Vector2 WorldToMapPoint(Vector3 point) {
		// Maps a 1000×1000 world square centred on the origin onto 256 map pixels, with x mirrored
		// and y ignored: world (0,_,0) gives mapPosition + (128,128), and world x = 500 gives a
		// map x offset of 0.
		return (new Vector2(500f - point.x, point.z + 500f) / 1000f) * 256f + mapPosition;
	}
	
	void DrawPath() {
		foreach (sPathFinder.Link link in navigation.currentPath) {
			Vector2 pos = WorldToMapPoint(link.from.transform.position);
			R.spr(32, 32, pos.x - 4f, pos.y - 4f);
		}
    }
    string GetTime() {
        // Example: dayFraction 0.5625 gives 13.5 hours, so 13 % 12 = 1 becomes "01" and the
        // minutes are 30, giving "01:30" and PM. Fraction 0 gives "00", which is replaced by "12"
        // to read 12:00 AM.
        float dayFraction = dayNightCycle.time;
        float hours = dayFraction * 24;
        float minutes = (hours - (int) hours) * 60;
        string time = ((int) (hours % 12)).ToString();
        if (time.Length < 2) time = "0" + time;
        if (time == "00") time = "12";

        string min = ((int) (minutes)).ToString();
        if (min.Length < 2) min = "0" + min;

        return time + ":" + min + "\n" + (dayFraction < 0.5 ? "AM" : "PM");
    } 
    void DrawWeather(){
        // Clamping below 1 keeps (int)(glyph * 4) within 0..3 for non-negative intensity, so x is
        // 32, 64, 96 or 128; intensity 0.6 selects 96.
        float weatherGlyph = Mathf.Min(weather.intensity, 0.999f);
        int x = 32 + ((int)(weatherGlyph * 4)) * 32;
        R.spr(x, 0, 14, 15, 32, 32);

        string temp = Mathf.Abs(Mathf.Round(dayNightCycle.Temperature())).ToString();
        if (temp.Length < 2)
                temp = "0" + temp;
        R.put("-" + temp, 18, 48);
        R.spr(48, 32, 42, 48);
    }
}
