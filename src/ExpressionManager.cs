/*
 * Drives avatar blend shapes from keyboard-triggered expressions. Awake builds one scratch slot
 * per blend shape for each skinned mesh under the loaded avatar. Start links each expression's
 * morph entries to renderers by name. Every Update resets all slots to -1, lets each active
 * expression raise slots through ApplyExpression, and then writes only the slots that were raised.
 * Where expressions overlap, the highest weight wins. The add, replace, delete and get methods
 * work on list indices, so callers must keep their indices in step with the list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Tracking;
using RootMotion.FinalIK;

public class ExpressionManager : MonoBehaviour
{
    private List<Expression> expressionList;
    /// <summary>
    /// Rebuilt every frame as a scratch buffer: entry i matches a skinned mesh renderer, and
    /// morphValues[j] matches that mesh's blend shape j.
    /// </summary>
    private Expression.MorphArray[] blendArray;

    private EventSystem system;

    void Awake()
    {
        expressionList = new List<Expression>();
        // LoadAvatar.avatarIk must already be set when Awake runs.
        SkinnedMeshRenderer[] meshes = LoadAvatar.avatarIk.GetComponentsInChildren<SkinnedMeshRenderer>();

        blendArray = new Expression.MorphArray[meshes.Length];

        int counter = 0;
        foreach (SkinnedMeshRenderer mesh in meshes)
        {
            blendArray[counter].meshRenderer = mesh;
            blendArray[counter].morphValues = new float[mesh.sharedMesh.blendShapeCount];

            counter++;
        }

        // Used in Update to tell whether the user is typing in an InputField.
        system = FindObjectOfType<EventSystem>();
    }

    // Use this for initialization
    void Start()
    {
        GameObject manager = GameObject.FindGameObjectWithTag("GameController");
        VRIK ik = manager.GetComponent<Calibrator>().ik;
        // Renderers are searched under the Calibrator's ik here, while blendArray was built from
        // LoadAvatar.avatarIk. ApplyExpression skips any renderer that is not in blendArray.
        SkinnedMeshRenderer[] skinMeshes = ik.GetComponentsInChildren<SkinnedMeshRenderer>();
        // Links only the expressions already in the list when Start runs.
        foreach (Expression expression in expressionList)
        {
            // MorphArray is a struct, so fields are set through the array element itself; a local
            // copy would not change the expression.
            for (int i = 0; i < expression.morphArray.Length; i++)
            {
                if (expression.morphArray[i].rendererName != null)
                {
                    if (expression.morphArray[i].meshRenderer == null)
                    {
                        for (int j = 0; j < skinMeshes.Length; j++)
                        {
                            // The loop does not break, so if several renderers share the name, the
                            // last match wins.
                            if (skinMeshes[j].gameObject.name.Equals(expression.morphArray[i].rendererName))
                            {
                                expression.morphArray[i].meshRenderer = skinMeshes[j];
                            }
                        }
                    }
                }
                else
                {
                    // With no renderer name, the first skinned mesh is used, so at least one must
                    // exist under ik.
                    expression.morphArray[i].meshRenderer = skinMeshes[0];
                    expression.morphArray[i].rendererName = skinMeshes[0].gameObject.name;
                }
            }
        }
    }

    public void AddExpression(Expression expression)
    {
        expressionList.Add(expression);
    }

    // expressionListのi行目をexpressionに置換
    public void ReplaceExpression(Expression expression, int i)
    {
        expressionList[i] = expression;
    }

    // expressionListのi行目を削除
    public void DeleteExpression(int i)
    {
        expressionList.RemoveAt(i);
    }

    // Update is called once per frame
    void Update()
    {
        //配列の初期化
        bool inputFieldSelected = false;
        // While an InputField has focus, held keys do not start expressions, but a key release
        // still resets an instant expression.
        if (system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<InputField>() != null) 
        {
            inputFieldSelected = true;
        }

        for (int i = 0; i < blendArray.Length; i++)
        {
            for (int j = 0; j < blendArray[i].morphValues.Length; j++)
            {
                // -1 marks a slot as untouched this frame, so blend shapes that no expression
                // drives keep whatever weight they already have.
                blendArray[i].morphValues[j] = -1.0f;
            }
        }

        foreach (Expression expression in expressionList)
        {
            // A time of 0 means the expression switches fully on or off at once instead of
            // ramping.
            if (expression.time == 0)
            {
                if (!inputFieldSelected && Input.GetKey(expression.key))
                {
                    ApplyExpression(expression, 1.0f);
                }
                else if (Input.GetKeyUp(expression.key))
                {
                    // At ratio 0 every positive morph still at -1 is set to 0, which clears the
                    // face on release unless another expression raised that slot this frame.
                    ApplyExpression(expression, 0.0f);
                }
            }
            else
            {
                if (!inputFieldSelected && Input.GetKey(expression.key))
                {
                    // Ramps up while the key is held. Example: time 0.5 and deltaTime 0.1 give
                    // currentTime 0.3 after three frames, so the ratio is 0.6. After release it
                    // ramps down at the same rate to 0.
                    expression.currentTime = Mathf.Min(expression.currentTime + Time.deltaTime, expression.time);
                    ApplyExpression(expression, expression.currentTime / expression.time);
                }
                else if (expression.currentTime > 0)
                {
                    expression.currentTime = Mathf.Max(expression.currentTime - Time.deltaTime, 0.0f);
                    ApplyExpression(expression, expression.currentTime / expression.time);
                }
            }
        }

        //配列に代入されている場合は変化
        for (int i = 0; i < blendArray.Length; i++)
        {
            for (int j = 0; j < blendArray[i].morphValues.Length; j++)
            {
                // Exact comparison works because slots only ever hold -1 or values of 0 or more.
                if (blendArray[i].morphValues[j] != -1.0f)
                {
                    blendArray[i].meshRenderer.SetBlendShapeWeight(j, blendArray[i].morphValues[j]);
                }
            }
        }
    }

    public Expression GetExpression(int i)
    {
        return expressionList[i];
    }



    /// <summary>
    /// Finds the blendArray entry with the same renderer reference and raises each blend shape to
    /// morphValue × ratio if that is higher. Non-positive morph values are never applied. Index j
    /// must stay below that renderer's blend shape count.
    /// </summary>
    private void ApplyExpression(Expression expression, float ratio)
    {
        for (int i = 0; i < expression.morphArray.Length; i++)
        {
            int rendererNumber = -1;

            for (int j = 0; j < blendArray.Length; j++)
            {
                if (blendArray[j].meshRenderer == expression.morphArray[i].meshRenderer)
                {
                    rendererNumber = j;
                    break;
                }
            }
            //rendererがない場合はスルー
            if (rendererNumber == -1)
            {
                continue;
            }

            for (int j = 0; j < expression.morphArray[i].morphValues.Length; j++)
            {
                float morphValue = expression.morphArray[i].morphValues[j];
                // Example: one expression with 80 at ratio 0.5 gives 40, and another with 60 at
                // ratio 1 gives 60, so the slot ends at 60 in either order.
                if (morphValue > 0 && blendArray[rendererNumber].morphValues[j] < morphValue * ratio)
                {
                    blendArray[rendererNumber].morphValues[j] = morphValue * ratio;
                }
            }
        }
    }

    public Expression[] GetAllExpressions()
    {
        // The array is new, but the Expression objects in it are the ones the manager still uses.
        return expressionList.ToArray(); 
    }

    public void SetAllExpressions(Expression[] expressions)
    {
        expressionList.Clear();
        // Renderer links are not resolved again here; only Start does that.
        expressionList.AddRange(expressions);
    }
}
