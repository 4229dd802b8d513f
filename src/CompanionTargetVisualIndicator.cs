using UnityEngine;

// Shows a marker where a companion has been sent (IndicatorPrefab at the point), removed when it gets there.
public class CompanionTargetVisualIndicator : MonoBehaviour
{
    public GameObject IndicatorPrefab;
    private GameObject _indicator;

    public void PutCompanionTargetIndicator(Vector3 position)
    {
        DestroyCompanionTargetIndicator();
        if (IndicatorPrefab != null)
            _indicator = Instantiate(IndicatorPrefab, position, Quaternion.identity);
    }

    public void DestroyCompanionTargetIndicator()
    {
        if (_indicator != null)
            Destroy(_indicator);
        _indicator = null;
    }
}
