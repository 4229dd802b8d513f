/*
 * Draws a fading line trail that follows this object around an anchor. Update ages out old points
 * and samples new ones along the movement since the last sample. It pushes each point onto a
 * sphere of Radius around Anchor plus AnchorOffset, then copies the list into the LineRenderer
 * that Start creates. Newest points sit at the front of the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ArcTrail : MonoBehaviour {
  private class TimedPoint {
    public Vector3 Point;
    public float SpawnTime;

    public TimedPoint(Vector3 point) {
      this.Point = point;
      this.SpawnTime = UnityEngine.Time.time;
    }

    public bool ShouldBeAlive(float lifeTime) {
      return UnityEngine.Time.time < this.SpawnTime + lifeTime;
    }
  }

  public Color StartColor = Color.white;
  public Color EndColor = Color.white;
  public float StartWidth = 0.5f;
  public float EndWidth = 0.0f;
  public float Radius = 1.5f;
  public float LifeTime = 1.0f;
  public int PointsPerUnitOfDistance = 10;
  public Material Material;

  public Transform Anchor;
  public Vector3 AnchorOffset;

  private LinkedList<TimedPoint> _points = new LinkedList<TimedPoint>();
  private LineRenderer _lineRenderer;
  private Vector3 _lastPosition;

  public Vector3 GetActualPoint(Vector3 reference) {
    if (Anchor != null) {
      // Example: with the center at the origin and Radius 1.5, a reference of (3,0,0) gives
      // (1.5,0,0).
      return (reference - Anchor.position - AnchorOffset).normalized * this.Radius + Anchor.position + AnchorOffset;
    }
    return reference;
  }

  private void Start() {
    this._lineRenderer = this.gameObject.AddComponent<LineRenderer>();
    this._lineRenderer.SetColors(StartColor, EndColor);
    this._lineRenderer.SetWidth(StartWidth, EndWidth);
    this._lineRenderer.useWorldSpace = true;

    this._lineRenderer.material = this.Material;
    this._lastPosition = this.transform.position;

    this._lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    this._lineRenderer.receiveShadows = false;
  }

  private void Update() {
    if (this.LifeTime > 0) {
      if (this._points.Count > 0) {
        LinkedListNode<TimedPoint> next;
        // Points get older from front to back, so the walk starts at the oldest end and stops at
        // the first live point.
        LinkedListNode<TimedPoint> current = this._points.Last;

        while (current != null) {
          if (current.Value.ShouldBeAlive(this.LifeTime)) {
            break;
          }
          else {
            next = current.Previous;
            this._points.Remove(current);
            current = next;
          }
        }
      }

      if (Anchor != null) {
        float distance = (this.transform.position - this._lastPosition).magnitude;
        // At 10 points per unit and 0.4 units moved this is 4, and the loop adds points at ratios
        // 1/3, 2/3 and 1, skipping ratio 0, which is the previous sample. Below two points
        // _lastPosition is kept, so small moves add up over frames.
        int pointsToAdd = Mathf.RoundToInt(this.PointsPerUnitOfDistance * distance);
        if (pointsToAdd > 1) {
          Vector3 lerped = new Vector3();
          for (int i = 1; i < pointsToAdd; i++) {
            float ratio = (float) i / (float) (pointsToAdd - 1);
            lerped = Vector3.Lerp(this._lastPosition, this.transform.position, ratio);
            this._points.AddFirst(new TimedPoint(this.GetActualPoint(lerped)));
          }
          this._lastPosition = lerped;
        }
      }

      this._lineRenderer.SetVertexCount(this._points.Count);
      if (this._points.Count > 0) {
        this._lineRenderer.enabled = true;

        int index = 0;
        LinkedListNode<TimedPoint> current = this._points.First;
        while (current != null) {
          this._lineRenderer.SetPosition(index++, current.Value.Point);
          current = current.Next;
        }
      }
    }
    else {
      // Resetting here keeps a later re-enable from drawing one long segment across the distance
      // moved in the meantime.
      this._lastPosition = this.transform.position;
      this._lineRenderer.enabled = false;
      this._points.Clear();
    }
  }
}
