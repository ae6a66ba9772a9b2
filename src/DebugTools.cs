/*
 * Editor-only helper: outside the editor it turns its own GameObject off at Start and stops there.
 * In the editor it takes the loaded avatar's Animator and makes one muscle slot per humanoid
 * muscle.
 */
using UnityEngine;

public class DebugTools : MonoBehaviour
{
    public string avatarPath;
    public GUIStyle style;
    private Animator animator;

    public float[] muscles;
    public Vector3 position;
    public Animator handAnim;

    // Use this for initialization
    void Start()
    {
        if(!Application.isEditor)
        {
            gameObject.SetActive(false);
            return;
        }

        animator = LoadAvatar.avatarIk.GetComponent<Animator>();
        muscles = new float[HumanTrait.MuscleCount];
        position = Vector3.up;
    }

    // Update is called once per frame
    void LateUpdate()
    {

    }
}
