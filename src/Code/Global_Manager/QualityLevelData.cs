/*
 * Captures Unity's quality level names once, when constructed, for later lookup.
 */
using UnityEngine;

public class QualityLevelData
{
	public string[] Names { get; private set; }

    public QualityLevelData()
	{
        Names = QualitySettings.names;
	}
}
