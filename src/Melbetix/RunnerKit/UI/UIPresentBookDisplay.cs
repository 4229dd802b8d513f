/*
 * Rebuilds a row of present objects for the level named in the score screen data. Refresh destroys
 * the previous objects, loads that level's metadata through the registered world map manager and
 * instantiates PresentPrefab once per present id. Each new object that has a UIPresent gets its id
 * and runs CheckStatus.
 */
using System.Collections.Generic;
using Melbetix.Unity.Config;
using UnityEngine;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Debug;

public class UIPresentBookDisplay : MonoBehaviour {

    public GameObject          PresentPrefab;
    public Vector3             Spacing          = Vector3.right;

    List<GameObject>           _presents        = new List<GameObject>();
    
    private void ClearPresents()
    {
        for (int i = 0; i < _presents.Count; ++i)
        {
            GameObject o = _presents[i];
            if (o == null)
            {
                continue;
            }

            Destroy(o);
        }

        _presents.Clear();
    }

    private void CreatePresent(string id)
    {
        // A missing prefab or empty id adds nothing and leaves no gap in the row.
        if (PresentPrefab == null || string.IsNullOrEmpty(id))
        {
            return;
        }

        // create it
        GameObject presentObject = Instantiate(PresentPrefab, Spacing * _presents.Count, Quaternion.identity);
        presentObject.transform.SetParent(transform, false);
        _presents.Add(presentObject);

        // grab the script to help set it up
        UIPresent present = presentObject.GetComponent<UIPresent>();
        if (present != null)
        {
            present.PresentID = id;
            present.CheckStatus();
        }
    }

    public void Refresh()
    {
        IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

        ClearPresents();

        ScoreScreenData scoreScreenData = StaticData.Get<ScoreScreenData>();

        // load the LevelMeta and start plopping stuff down
        LevelMeta meta = worldMapManager.LoadLevelMetaData(scoreScreenData.LevelName);
        for (int i = 0; i < meta.Presents.Count; ++i)
        {
            CreatePresent(meta.Presents[i]);
        }
    }
}
