/*
 * Forms one node of a CameraPath graph and runs in edit mode as well as play mode. Links are kept
 * two-way: each Link or Unlink call mirrors itself on the other node. A node registers with its
 * owning path on Start if the path does not already list it, and leaves the path when destroyed or
 * orphaned.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CameraPathNode : MonoBehaviour {

    [SerializeField]
    private CameraPath  _parent = null;
    [SerializeField]
    private List<CameraPathNode> _connected = new List<CameraPathNode>();

    public CameraPath   Owner {
        get { return _parent; }
        // The owner can only be set while it is unset; any later assignment is ignored.
        set {
            if(_parent == null)
                _parent = value;
        }
    }
    public List<CameraPathNode> Connected { get { return _connected; } }
    public Vector3              Position {
        get { return transform.position; }
        set { transform.position = value; }
    }
    public int  NumConnected { get { return _connected.Count; } }

    public bool             IsLinked(CameraPathNode other) { return other != null && _connected.Contains(other); }
    public bool             Link(CameraPathNode other) {
        if(other != null && other != this && !IsLinked(other)) {
            _connected.Add(other);
            // The reverse call adds this node to the other node's list. When it calls back,
            // IsLinked is already true, so the recursion stops after one round.
            other.Link(this);
            return true;
        }
        return false;
    }
    public bool             Unlink(CameraPathNode other, bool twoWay = true) {
        if(other != null) {
            if(twoWay)
                other.Unlink(this, false);
            return _connected.Remove(other);
        }
        return false;
    }
    public void             UnlinkAll() {
        // Neighbours are told not to call back, so this list is never modified while the loop is
        // walking it.
        for(int i = 0; i < _connected.Count; ++i) {
            if(_connected[i] != null)
                _connected[i].Unlink(this, false);
        }
        _connected.Clear();
    }
    public void             Orphan() {
        UnlinkAll();
        _parent.RemoveNode(this);
    }

    private void OnDestroy() {
        UnlinkAll();
        _parent.RemoveNode(this);
    }
    private void Start () {
        // we may assign ourselves after first being added
        if(!_parent.ContainsNode(this)) {
            // A node registered here starts with no links and drops any connections it was
            // serialized with.
            _parent.AddNode(this);
            UnlinkAll();
        }
    }
}
