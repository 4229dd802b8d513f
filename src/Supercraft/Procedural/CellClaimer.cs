using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class CellClaimer : MonoBehaviour
    {
        public enum ClaimType
        {
            None,
            Circle,
            Rectangle
        }

        [SerializeField]
        ClaimType _claimType = ClaimType.None;

        [SerializeField]
        float _claimRadius;

        [SerializeField]
        Vector2 _claimRectangleMin;

        [SerializeField]
        Vector2 _claimRectangleMax;

        public static void ClaimObject(GameObject go, PlatformCellContainer container)
        {
            if (go == null || container == null)
            {
                return;
            }

            foreach (var claimer in go.GetComponentsInChildren<CellClaimer>())
            {
                claimer.Claim(container);
            }
        }

        bool IsPositionInClaimRange(Vector3 worldPosition)
        {
            if (_claimType == ClaimType.None)
            {
                return false;
            }

            var p = worldPosition - transform.position;
            p = Quaternion.Inverse(transform.rotation) * p;

            if (_claimType == ClaimType.Circle)
            {
                return p.sqrMagnitude <= (_claimRadius * _claimRadius);
            }
            else if (_claimType == ClaimType.Rectangle)
            {
                return p.x >= _claimRectangleMin.x
                    && p.x <= _claimRectangleMax.x
                    && p.z >= _claimRectangleMin.y
                    && p.z <= _claimRectangleMax.y;
            }
            else
            {
                return false;
            }
        }

        public void Claim(PlatformCellContainer container)
        {
            if (_claimType == ClaimType.None)
            {
                return;
            }

            for (var r = 0; r < container.RowCount; r++)
            {
                var row = container.GetRow(r);

                if (row == null)
                {
                    continue;
                }

                for (var c = 0; c < row.ColumnCount; c++)
                {
                    var cell = row.GetColumn(c);

                    if (cell == null || cell.IsClaimed)
                    {
                        continue;
                    }

                    if (IsPositionInClaimRange(container.GetCellWorldPosition(c, r)))
                    {
                        cell.Claim();
                    }
                }
            }
        }

        void OnDrawGizmosSelected()
        {
            if (_claimType == ClaimType.None)
            {
                return;
            }

            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

            if (_claimType == ClaimType.Circle)
            {
                HelperFunctions.DrawGizmoWireCircle(Vector3.zero, _claimRadius);
            }
            else if (_claimType == ClaimType.Rectangle)
            {
                var min = new Vector3(_claimRectangleMin.x, 0f, _claimRectangleMin.y);
                var max = new Vector3(_claimRectangleMax.x, 0f, _claimRectangleMax.y);

                Gizmos.DrawWireCube((min + max) * 0.5f, max - min);
            }
        }
    }
}
