/*
 * Holds references for one stat row: current value, next value, name and highlight object. It has
 * no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class StatsLabel : MonoBehaviour
{
    public TextMeshProUGUI statNow;
    public TextMeshProUGUI statNext;
    public TextMeshProUGUI statName;
    public GameObject Highlight;
}
