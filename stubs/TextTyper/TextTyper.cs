// Stand-in for RedBlueGames TextTyper: types its text into the Text on the same object, one character per interval.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RedBlueGames.Tools.TextTyper
{
    // Event slots the scene wires (as the inspector would): CharacterPrinted -> TrainerController.handleCharacterPrinted,
    // PrintCompleted -> TrainerController.handlePrintCompleted.
    [Serializable]
    public class CharacterPrintedEvent
    {
        private Action<string> listeners;
        public void AddListener(Action<string> call) { listeners += call; }
        public void Invoke(string printedCharacter) { if (listeners != null) listeners(printedCharacter); }
    }

    [Serializable]
    public class PrintCompletedEvent
    {
        private Action listeners;
        public void AddListener(Action call) { listeners += call; }
        public void Invoke() { if (listeners != null) listeners(); }
    }

    public class TextTyper : MonoBehaviour
    {
        private const float defaultPrintDelay = 0.02f;

        public CharacterPrintedEvent CharacterPrinted = new CharacterPrintedEvent();
        public PrintCompletedEvent PrintCompleted = new PrintCompletedEvent();

        private string fullText = string.Empty;
        private IEnumerator typing;

        public void TypeText(string text, float printDelay)
        {
            if (typing != null)
            {
                StopCoroutine(typing);
            }
            fullText = text;
            typing = typeTextCharByChar(text, printDelay < 0 ? defaultPrintDelay : printDelay);
            StartCoroutine(typing);
        }

        public bool IsSkippable()
        {
            return typing != null;
        }

        public void Skip()
        {
            if (typing != null)
            {
                StopCoroutine(typing);
                typing = null;
            }
            GetComponent<Text>().text = fullText;
            PrintCompleted.Invoke();
        }

        private IEnumerator typeTextCharByChar(string text, float printDelay)
        {
            Text label = GetComponent<Text>();
            label.text = string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                if (i > 0)
                {
                    // Unscaled, so typing goes on while the game is paused.
                    float next = Time.realtimeSinceStartup + printDelay;
                    while (Time.realtimeSinceStartup < next)
                    {
                        yield return null;
                    }
                }
                label.text = text.Substring(0, i + 1);
                CharacterPrinted.Invoke(text[i].ToString());
            }
            typing = null;
            PrintCompleted.Invoke();
        }
    }
}
