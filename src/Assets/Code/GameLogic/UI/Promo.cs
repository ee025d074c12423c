/*
 * Downloads a short promo description and shows its image on a plane, and a click opens the link
 * it names. Start runs Continue, which fetches the text at `link` and splits it on spaces: the
 * first token becomes the click destination and the second is an image URL. That image is
 * downloaded into the plane's main texture, and then `finished` is set. Meanwhile Update shrinks
 * the whole promo while the middle panel is open, spins the loading sprite until `finished`, and
 * afterwards fades the plane's colour to white. OnClick ignores clicks until a destination is
 * known.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Libaries;
using UnityEngine;
using System.Collections;
using Assets.Code.UI;

namespace Assets.Code.GameLogic.UI
{
    public class Promo : MonoBehaviour
    {
        public tk2dSprite LoadingSprite;
        public Renderer Plane;
        public tk2dTextMesh loadingLabel;
        public GameObject WebPlayerImage;

        public string link = "http://content.example/test.html";

        private WWW www;
        /// <summary>
        /// Switches Update from spinning the loader to fading in the image; it is set only after
        /// the texture has been applied.
        /// </summary>
        private bool finished = false;
        private string _destinationLink;

        // Use this for initialization
        void Start()
        {
            StartCoroutine(Continue());
            Destroy(WebPlayerImage);
        }

        // Update is called once per frame
        void Update()
        {
            if (Button.MiddlePanel != null && Button.MiddlePanel.gameObject.activeSelf)
            {
                // Each frame the Lerp covers a deltaTime*8 share of the remaining gap, so at 60
                // fps that is about 13% per frame.
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 8);
            }
            else
            {
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 8); 
            }

            if (!finished)
            {
                // This turns the loader 360 degrees per second, whatever the frame rate.
                LoadingSprite.transform.localEulerAngles += Vector3.forward * Time.deltaTime * 360;
            }
            else
            {
                // At 60 fps the factor is about 0.0056, so the fade to white takes several
                // seconds.
                Plane.material.SetColor("_Color", Color.Lerp(Plane.material.GetColor("_Color"), Color.white, Time.deltaTime / 3));
            }
        }

        IEnumerator Continue()
        {
            www = new WWW(link);
            yield return www;
            if (!String.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Couldn't download");
                Debug.LogError(www.error);
            }
            Debug.Log("Downloaded:  " + www.text);

            // For example, "a b c" gives links[0]="a" (destination) and links[1]="b" (image); any
            // further tokens are ignored.
            string[] links = www.text.Split(' ');

            // With fewer than two tokens, such as empty text, the loader is hidden and
            // _destinationLink stays null, so OnClick does nothing.
            if (links.Length < 2)
            {
                LoadingSprite.gameObject.SetActive(false);
                loadingLabel.gameObject.SetActive(false);
                yield break;
            }

            _destinationLink = links[0];


            www = new WWW(links[1]);

            yield return www;
            if (!String.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Couldn't download");
                Debug.LogError(www.error);

                LoadingSprite.gameObject.SetActive(false);
                loadingLabel.gameObject.SetActive(false);
                yield break;
            }

            Plane.material.mainTexture = www.texture;
            Plane.gameObject.SetActive(true);

            finished = true;

            LoadingSprite.gameObject.SetActive(false);
            loadingLabel.gameObject.SetActive(false);
        }

        void OnClick()
        {
            if (String.IsNullOrEmpty(_destinationLink))
            {
                return;
            }

            Application.OpenURL(_destinationLink);
        }
    }
}
