/*
 * Extends the walkable marine lizard so that it skips obstacle dodging while Standing. In each
 * late frame, while its joint holds a connected body, it moves the joint anchor to the eater and
 * eases the jaw and head toward fixed poses, faster the larger the held body is than its own
 * scale.
 */
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.Generic;
using Assets.Code.Things;
using DigitalSalmon;
using DigitalSalmon.Animations;
using UnityEngine;
using Assets.Code.GameLogic.Things.SpecialFishes;
namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Aigialosaurus : MarineLizardWalkable
    {
        protected override void DodgeObtacle()
        {
            if (this.Standing == true)
            {
                return;
            }
            base.DodgeObtacle();
        }

        protected override void LateUpdate()
        {
            if (_joint != null && _joint.connectedBody != null)
            {
                // The anchor is in local space, so the world offset to the eater is divided by
                // Scale and turned back by the inverse rotation.
                _joint.anchor = Quaternion.Inverse(transform.rotation) * ((_eater.transform.position - transform.position) / this.Scale);

                if (_jaw != null)
                {
                    // Blend factor is 0.3 + 0.5 × clamped excess scale: a held body at 1.4 against
                    // _scale 1.0 gives 0.5 per frame, and an excess of 1 or more caps it at 0.8.
                    _jaw.transform.localRotation = Quaternion.Lerp(_jaw.transform.localRotation, Quaternion.Euler(new Vector3(0f, 60f, 0f)), 0.3f + 0.5f * Mathf.Clamp01(_joint.connectedBody.transform.localScale.x - _scale));
                }
                if (_head != null)
                {
                    _head.transform.localRotation = Quaternion.Lerp(_head.transform.localRotation, Quaternion.Euler(new Vector3(0f, -9f, 0f)), 0.25f + 0.3f * Mathf.Clamp01(_joint.connectedBody.transform.localScale.x - _scale));
                }
            }
        }
    }
}
