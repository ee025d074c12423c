/*
 * Rebuilds the list of creature rows every time the list is enabled. It destroys the old rows and
 * loads every LivingEntity under Resources "NPCS". These are sorted by MinSize, pirate crabs are
 * skipped, and each entity found in the map's active spawns gets a clone of the hidden template
 * row.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Maps;
using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class ServerSettingsCreatureList : MonoBehaviour
    {
        [SerializeField]
        private ServerSettingsCreatureListItem example;

        private List<ServerSettingsCreatureListItem> list;

        void OnEnable()
        {
            // The template stays hidden; only its clones are shown.
            example.gameObject.SetActive(false);
            if (list != null)
            {
                for (int j = 0; j < list.Count; j++)
                {
                    // Rows that were already destroyed compare equal to null in Unity and are
                    // skipped.
                    if (list[j] != null)
                    {
                        Destroy(list[j].gameObject);
                    }
                }
            }

            list = new List<ServerSettingsCreatureListItem>();

            List<LivingEntity> ls = new List<LivingEntity>(Resources.LoadAll<LivingEntity>("NPCS"));
            // Sorts from smallest to largest MinSize.
            ls = ls.OrderBy(entity => entity.MinSize).ToList();
            
            int i = 0;

            foreach (LivingEntity entity1 in ls)
            {
                if (entity1 is Things.Crabs.PirateCrab)
                {
                    continue;
                }
                if (Map.Instance.ActiveSpawns.ContainsKey(entity1))
                {
                    ServerSettingsCreatureListItem result = Instantiate(example.gameObject).GetComponent<ServerSettingsCreatureListItem>();
                    // Shares the template's parent, so the local offsets below are relative to it.
                    result.transform.parent = example.transform.parent;
                    result.Entity = entity1;
                    result.gameObject.SetActive(true);
                    // Rows step 0.9 units downward, so the third row (i=2) sits 1.8 below the
                    // template.
                    result.transform.localPosition = example.transform.localPosition + new Vector3(0, -0.9f * i);
                    i++;
                    list.Add(result);
                }
            }
        }
    }
}
