/*
 * Loads a CSV text asset at start into a jagged string array; the static parser can also be used
 * without an instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UniCSV;

public class sSpreadsheet : MonoBehaviour
{
    public TextAsset textFile;

    [HideInInspector]
    public string[][] data;

    void Start()
    {
        data = GetData(textFile);
    }

    public static string[][] GetData(TextAsset file)
    {
        List<List<string>> rawData = CsvParser.ParseFromString(file.text, false, true);
        List<string[]> data = new List<string[]>();
        foreach (List<string> l in rawData)
        {
            // Each row keeps its own length.
            data.Add(l.ToArray());
        }
        return data.ToArray();
    }
}
