using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Maps
{
    public class MapQuadTree : MonoBehaviour
    {
        public Vector2 _size = new Vector2(500, 500);
        public int Depth = 2;
        public float Margin = 25f;

        public List<ActiveThing> ObjectsVisible = new List<ActiveThing>();

        private MapQuadTree _parent;
        private MapQuadTree[] _children;
        private Vector2 _min;

        private void Update()
        {
            if (_parent == null)
                ForceRefresh();
        }

        public void ForceRefresh()
        {
            if (_parent != null)
            {
                _parent.ForceRefresh();
                return;
            }

            _min = new Vector2(transform.position.x, transform.position.z);
            Build();
            Clear();
            if (Map.Instance == null)
                return;

            foreach (ActiveThing thing in Map.Instance.ActiveThings)
            {
                if (thing == null || !thing.gameObject.activeInHierarchy)
                    continue;
                Vector3 p = thing.transform.position;
                Vector2 xz = new Vector2(Mathf.Clamp(p.x, _min.x, _min.x + _size.x), Mathf.Clamp(p.z, _min.y, _min.y + _size.y));
                Insert(thing, xz);
                thing.Branch = GetTreeFor(xz);
            }
        }

        public MapQuadTree GetTreeFor(Vector2 point)
        {
            if (_children == null)
                return this;
            int i = (point.x < _min.x + _size.x / 2 ? 0 : 1) + (point.y < _min.y + _size.y / 2 ? 0 : 2);
            return _children[i].GetTreeFor(point);
        }

        private void Build()
        {
            if (Depth <= 0)
                return;
            Vector2 half = _size / 2;
            if (_children == null)
            {
                _children = new MapQuadTree[4];
                for (int i = 0; i < 4; i++)
                {
                    GameObject o = new GameObject("Branch " + i);
                    o.transform.parent = transform;
                    _children[i] = o.AddComponent<MapQuadTree>();
                    _children[i]._parent = this;
                }
            }
            for (int i = 0; i < 4; i++)
            {
                MapQuadTree c = _children[i];
                c._size = half;
                c.Depth = Depth - 1;
                c.Margin = Margin;
                c._min = _min + new Vector2(i % 2 * half.x, i / 2 * half.y);
                c.Build();
            }
        }

        private void Clear()
        {
            ObjectsVisible.Clear();
            if (_children != null)
                foreach (MapQuadTree c in _children)
                    c.Clear();
        }

        private void Insert(ActiveThing thing, Vector2 point)
        {
            if (_parent != null && (point.x < _min.x - Margin || point.y < _min.y - Margin
                || point.x > _min.x + _size.x + Margin || point.y > _min.y + _size.y + Margin))
                return;
            ObjectsVisible.Add(thing);
            if (_children != null)
                foreach (MapQuadTree c in _children)
                    c.Insert(thing, point);
        }
    }
}
