/*
 * Pairs a character with the GameObject used to show it.
 */
using UnityEngine;

[System.Serializable]
public class CharacterAlphabet
{
    public GameObject prefsAlphabeto;
    public char character = ' ';
}
