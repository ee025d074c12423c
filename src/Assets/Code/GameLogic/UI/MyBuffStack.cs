/*
 * Mirrors the buffs of the living player's entity as a column of icons cloned from a hidden
 * template. Each frame Update fetches the BuffStack, or starts clearing every icon when there is
 * no living player. UpdateAllBuffs then creates missing icons, refreshes their progress, stack
 * count and vertical offset, and starts a shrink-out on icons whose buff has left the stack. Icons
 * are keyed by buff type in _uiBuffs. A finished shrink only queues its key in _toRemove, and
 * UpdateAllBuffs drains that queue after both of its loops.
 */
using System;
using System.Collections.Generic;
using Assets.Code.GameLogic.Things.Buffs;
using Assets.Code.GameLogic.UI.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.UI
{
    public class MyBuffStack : MonoBehaviour
    {

        public UIBuff ExampleUIBuff;
        /// <summary>
        /// Set in Awake so other code can reach the live instance.
        /// </summary>
        public static MyBuffStack Instance;

        private BuffStack _stack;

        /// <summary>
        /// One icon per buff type. An entry can hold a destroyed object, which UpdateAllBuffs
        /// detects through Unity's null check and replaces.
        /// </summary>
        private Dictionary<Type, UIBuff> _uiBuffs = new Dictionary<Type, UIBuff>();
        /// <summary>
        /// Keys whose shrink has finished. A key whose buff reappears before the drain is taken
        /// back out, so its icon survives.
        /// </summary>
        private List<Type> _toRemove = new List<Type>();



        void Awake()
        {
            Instance = this;
            // The template is only a source for clones, so it stays hidden.
            ExampleUIBuff.gameObject.SetActive(false);
        }


        void Update()
        {
            // Reset every frame so a dead or missing player entity leads to RemoveAllBuffs rather
            // than a stale stack.
            Stack = null;
            if (PlayerController.Instance && PlayerController.Instance.CurrentLivingEntity && !PlayerController.Instance.CurrentLivingEntity.Dead)
            {
                Stack = PlayerController.Instance.CurrentLivingEntity.BuffStack;
            }
            if (Stack == null)
            {
                RemoveAllBuffs();
            }
            else
            {
                UpdateAllBuffs();
            }
        }

        private void RemoveAllBuffs()
        {
            if (_uiBuffs.Count > 0)
            {
                foreach (var uiBuff in _uiBuffs)
                {
                    RemoveBuff(uiBuff.Key);
                }
            }
        }

        private void RemoveBuff(Type key)
        {
            // The IsFadingOut guard stops repeated calls on later frames from starting a second
            // shrink for the same icon.
            if (!_uiBuffs[key].IsFadingOut)
            {
                _uiBuffs[key].IsFadingOut = true;


                var buff = _uiBuffs[key];
                buff.enabled = false;

                Type key1 = key;
                // Shrinks the icon to zero over a random 0.1 to 0.2 seconds. The null checks cover
                // the object being destroyed before the ease ends.
                buff.RemoveCoroutine = StartCoroutine(Ease._Vector3(buff.transform.localScale, Vector3.zero, 0.1f + Random.Range(0f, 0.1f), EaseType.InOut, l0 =>
                {
                    if (buff != null)
                        buff.transform.localScale = l0;
                }, () =>
                {
                    _toRemove.Add(key1);

                    if (buff != null)
                        Destroy(buff.gameObject);
                }));
            }
        }

        void UpdateAllBuffs()
        {
            // Offset grows by 6 per buff in stack order: the first icon gets 0, the second 6 and
            // the third 12.
            float height = 0;
            foreach (var buff in _stack.GetBuffs())
            {
                // Rebuilds the icon if its type has no entry or its object was destroyed. The
                // stale entry is removed first because CreateNewUIBuff uses Dictionary.Add, which
                // throws on a duplicate key.
                if (!_uiBuffs.ContainsKey(buff.Key) || _uiBuffs[buff.Key] == null)
                {
                    if (_uiBuffs.ContainsKey(buff.Key) && _uiBuffs[buff.Key] == null)
                        _uiBuffs.Remove(buff.Key);
                    
                    CreateNewUIBuff(buff.Value.Buff);
                }

                if (_toRemove.Contains(buff.Key))
                {
                    _toRemove.Remove(buff.Key);
                    _uiBuffs[buff.Key].IsFadingOut = false;
                }

                var buffApply = buff.Value;
                var uiBuff = _uiBuffs[buff.Key];
                if (buffApply.Buff.HasTime)
                {
                    // Timed buffs show remaining time as a fraction, e.g. 3 s left of 10 gives
                    // 0.3. Untimed buffs compute their own progress from the player entity.
                    uiBuff.Progress = buffApply.TimeLeft / buffApply.Duration;
                }
                else
                {
                    uiBuff.Progress = buffApply.Buff.GetProgress(PlayerController.Instance.CurrentLivingEntity);
                }

                uiBuff.Stack = buffApply.Stack;
                uiBuff.HeightOffset = height;

                // If a buff comes back during its shrink, the shrink is stopped and the component
                // is re-enabled.
                if (uiBuff.RemoveCoroutine != null)
                {
                    StopCoroutine(uiBuff.RemoveCoroutine);
                    uiBuff.enabled = true;
                    _uiBuffs[buff.Key].IsFadingOut = false;

                }

                height += 6;
            }

            foreach (var uiBuff in _uiBuffs)
            {
                // Icons whose type is no longer in the stack start fading. RemoveBuff does not
                // touch the dictionary, so this enumeration stays valid.
                if (!_stack.GetBuffs().ContainsKey(uiBuff.Key))
                {
                    RemoveBuff(uiBuff.Key);
                }
            }


            if (_toRemove.Count > 0)
            {
                foreach (Type remove in _toRemove)
                {
                    _uiBuffs.Remove(remove);
                }

                _toRemove.Clear();
            }

        }

        void CreateNewUIBuff(ABuff buff)
        {
            // The clone goes under the template's parent with the same local transform. It must be
            // activated because the template is inactive.
            GameObject exampleClone = GameObject.Instantiate(ExampleUIBuff.gameObject);
            exampleClone.transform.parent = ExampleUIBuff.transform.parent;
            exampleClone.transform.localPosition = ExampleUIBuff.transform.localPosition;
            exampleClone.transform.localScale = ExampleUIBuff.transform.localScale;
            exampleClone.transform.localRotation = ExampleUIBuff.transform.localRotation;
            exampleClone.gameObject.SetActive(true);

            UIBuff uiBuff = exampleClone.GetComponent<UIBuff>();
            uiBuff.Icon = buff.Icon;
            uiBuff.Color = buff.Color;

            // The Questionmark component receives the buff's description, name and icon.
            Questionmark mark = exampleClone.GetComponent<Questionmark>();
            mark.text = buff.Description;
            mark.title = buff.name;
            mark.icon = buff.Icon;

            _uiBuffs.Add(buff.GetType(), uiBuff);
        }

        #region Properties

        public BuffStack Stack
        {
            get { return _stack; }
            set { _stack = value; }
        }

        #endregion
    }
}
