using System.Collections.Generic;
using UnityEngine;

public class AutoGenerateRagdoll : MonoBehaviour
{
    public float Size = 0.25f;

    private bool _built;

    public void ForceBuild(float scale, float mass, Collider mainCollider)
    {
        if (_built)
            return;
        SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>();
        if (skin == null || skin.bones == null)
            return;

        List<Transform> bones = new List<Transform>();
        foreach (Transform bone in skin.bones)
        {
            if (bone != null && bone != transform && bone.GetComponent<Rigidbody>() == null)
                bones.Add(bone);
        }
        if (bones.Count == 0)
            return;
        _built = true;

        foreach (Transform bone in bones)
        {
            Rigidbody body = bone.gameObject.AddComponent<Rigidbody>();
            body.mass = mass / bones.Count;
            body.useGravity = false;
            SphereCollider sphere = bone.gameObject.AddComponent<SphereCollider>();
            sphere.radius = Size * scale / Mathf.Max(bone.lossyScale.x, 0.0001f);
            if (mainCollider != null)
                Physics.IgnoreCollision(sphere, mainCollider);
        }

        foreach (Transform bone in bones)
        {
            Rigidbody connected = null;
            for (Transform p = bone.parent; p != null && connected == null; p = p.parent)
                connected = p.GetComponent<Rigidbody>();
            CharacterJoint joint = bone.gameObject.AddComponent<CharacterJoint>();
            joint.connectedBody = connected;
            RagdollSettings settings = bone.GetComponent<RagdollSettings>();
            if (settings != null)
                joint.axis = settings.axis;
        }
    }
}
