/*
 * Test scene for the score display. Start creates and initializes InGameStatistics and subscribes
 * to score changes. Three OnGUI buttons add 100, 200 or 500 points, and each change tweens the
 * sprite number label to the new score.
 */
using UnityEngine;
using Telreto;
using Telreto.ProjectD.Content.Singletons;

public class ScoreTestScene : MonoBehaviour
{
    [SerializeField]
    private SpriteNumLabel      _numLabel;

    private void Start()
    {
        // The instance is created and initialized before the handler is added.
        InGameStatistics.CreateInstance();
        InGameStatistics.Instance.Initialize();

        InGameStatistics.Instance.AddOnScoreChanged(_OnScoreUpdate);
    }

    private void _OnScoreUpdate(int resultScore)
    {
        // The label is optional; without it score changes are ignored.
        if(_numLabel != null)
        {
            _numLabel.SetTweenNumber(resultScore);
        }
    }

    private void OnGUI()
    {
        if(GUILayout.Button("Add Score : 100"))
        {
            InGameStatistics.Instance.AddScore(100);
        }

        if (GUILayout.Button("Add Score : 200"))
        {
            InGameStatistics.Instance.AddScore(200);
        }

        if (GUILayout.Button("Add Score : 500"))
        {
            InGameStatistics.Instance.AddScore(500);
        }
    }
}
