/*
 * Rebuilds the status bar from a set of parameters, cloning the PanelStatus template once per
 * parameter under this object and then hiding the template.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelStatuses : MonoBehaviour
{

    List<GameObject> OldPanels = new List<GameObject>();
    public GameObject PanelStatus;

    internal void Prepare(IEnumerable<ParameterProgress> parameters)
    {
        foreach (var i in OldPanels) {
            // Destroys the rows created by earlier calls.
            Destroy(i);
        }
        foreach (var parameterProgress in parameters) {
            var panelStatus = Instantiate(PanelStatus);
            panelStatus.GetComponent<PanelStatus>().Prepare(parameterProgress);
            panelStatus.transform.SetParent(transform);
            // The local scale is reset because SetParent keeps world scale by default.
            panelStatus.transform.localScale = new Vector3(1f, 1f, 1f);
            panelStatus.SetActive(true);
            OldPanels.Add(panelStatus);
        }
        PanelStatus.SetActive(false);
    }
}
