// A stand-in for TextMesh Pro, written for this project: a text prints itself when it changes.
using System;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        string value = "";

        public string text
        {
            get => value;
            set
            {
                if (value != this.value && !Engine.building)
                {
                    Console.WriteLine(gameObject.name + ": " + value);
                }
                this.value = value;
            }
        }
    }
}
