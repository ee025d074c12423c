/*
 * Freezes a kelp's rigidbodies when the camera is far and releases them when it comes back, with
 * distances scaled by graphics quality.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Things.Extensions;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.GameLogic;
using Object = UnityEngine.Object;
using Settings = Assets.Code.GameLogic.UI.Settings;

[ExecuteInEditMode]
public class KelpPhysics : MonoBehaviour
{
    public bool _Validate;
    public bool RotateUp;
    public bool RotateUpAll;
    public List<Rigidbody> Rigidbodies;
    private Vector3 position;
    private bool _isKinematic;

    private void Start()
    {
        // Distance is measured from this Start position, not the live transform.
        position = transform.position;
    }

    private void Update()
    {
 
        float dist = Vector3.Distance(position, InGameCamera.CameraPosition);
        // At quality 2, bodies freeze beyond 30 units and thaw inside 30; thawing is capped at 50,
        // so at quality 5 they freeze beyond 60 but thaw only inside 50.
        if (dist > 10+10*Settings.Graphics.Quality && !_isKinematic)
        {
            for (int i = 0; i < Rigidbodies.Count; i++)
            {
                Rigidbodies[i].isKinematic = true;
            }
            _isKinematic = true;
            
        }else if (dist < Mathf.Min(50, 10+10*Settings.Graphics.Quality) && _isKinematic)
        {
            for (int i = 1; i < Rigidbodies.Count; i++)
            {
                Rigidbodies[i].isKinematic = false;
            }
            _isKinematic = false;
        }
    }
}
