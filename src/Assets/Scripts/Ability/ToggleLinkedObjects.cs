/*
 * Mirrors this component's enabled state onto other objects: enabling it activates them, and
 * disabling or destroying it deactivates them.
 */
using UnityEngine;

public class ToggleLinkedObjects : MonoBehaviour
{
    [Header("Объекты под управлением")]
    public GameObject[] linkedObjects;

    void OnEnable()
    {
        SetLinkedObjectsState(true);
    }

    void OnDisable()
    {
        SetLinkedObjectsState(false);
    }

    private void SetLinkedObjectsState(bool state)
    {
        if (linkedObjects == null || linkedObjects.Length == 0) return;

        foreach (GameObject obj in linkedObjects)
        {
            // Null entries are skipped.
            if (obj != null)
                obj.SetActive(state);
        }
    }
}
