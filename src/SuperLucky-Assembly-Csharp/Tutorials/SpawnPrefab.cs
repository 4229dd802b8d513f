/*
 * Creates one copy of a prefab at this object's position and then removes this component. If
 * waitForMeshRender is set, the copy waits until the object's MeshRenderer is enabled, checked in
 * Start and again every Update. Otherwise it spawns as soon as Start runs. Options copy this
 * object's rotation and make the copy a child of this object.
 */
#nullable disable
using UnityEngine;

#nullable disable
namespace Melbetix.SuperLucky.Effects
{
  public class SpawnPrefab : MonoBehaviour
  {
    [SerializeField]
    private GameObject _prafab;
    [SerializeField]
    private bool spawnAsChild;
    [SerializeField]
    private bool inheritRotation = true;
    [SerializeField]
    private bool waitForMeshRender = true;
    private bool _spawned;

    private void Start()
    {
      // This mode requires a MeshRenderer on the same GameObject.
      if (this.waitForMeshRender)
      {
        if (this.GetComponent<MeshRenderer>().enabled)
          this.Spawn();
      }
      else
        this.Spawn();
    }

    private void Spawn()
    {
      // Destroy is deferred to the end of the frame, so Update can still run after Start has
      // spawned. This flag keeps that from making a second copy.
      if (this._spawned)
        return;
      this._spawned = true;
      GameObject spawnedObject = Object.Instantiate<GameObject>(this._prafab, this.transform.position, Quaternion.identity);
      if (this.inheritRotation)
        spawnedObject.transform.rotation = this.transform.rotation;
      // Assigning the parent keeps the copy's world position and rotation.
      if (this.spawnAsChild)
        spawnedObject.transform.parent = this.transform;
      // Only this component is destroyed, and the GameObject stays.
      Object.Destroy((Object) this);
    }

    private void Update()
    {
      if (this.waitForMeshRender)
      {
        if (this.GetComponent<MeshRenderer>().enabled)
          this.Spawn();
      }
      else
        this.Spawn();
    }
  }
}
