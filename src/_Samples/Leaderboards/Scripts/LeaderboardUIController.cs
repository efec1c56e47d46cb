/*
 * Fills a leaderboard panel from leaderboard requests. At Start it collects the numbered child
 * objects that act as rows. On each successful network login, and on each later re-enable, it
 * requests scores and writes each name and score into the rows in order. The row list built by
 * SetHoldersElemenents is the state the other methods share, and until it exists SetDatas does
 * nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;

public class LeaderboardUIController : MonoBehaviour, DraneVik.ILeaderboardPanelUIController
{
    public string childContentNamePrefix ;
    /// <summary>
    /// Rows in suffix order (1, 2, ...); null until Start finds the first row.
    /// </summary>
    private IList<GameObject> contentElements;
    void OnEnable()
    {
        // Unity calls OnEnable before Start on the first enable, so the null check skips that call
        // and refreshes only on later re-enables.
        if(contentElements != null)
        UpdateDatas();
    }
    void Start()
    {
        // Overwrites any value set in the inspector before the rows are looked up.
        childContentNamePrefix = "UserScoreObject";
        
        SetHoldersElemenents(childContentNamePrefix);//inicijalizacija elemenata sa scene
        
        Hyperion.Network.OnLoginSuccessfully += _onSuccessfullyLogin;
        Hyperion.Network.OnLoginFailed += _onFailedLogin;
    }
    void Update() { }


    void _onFailedLogin()
    {
        Debug.LogWarning("Leaderboard: User not logged");
    }
    void _onSuccessfullyLogin()
    {
        UpdateDatas();
    }

    public void UpdateDatas(string dataKey="highscore")
    {
        // Passes null where the Facebook subclass passes friend ids; the callback writes the
        // returned scores into the rows.
        Hyperion.Network.Leaderboards(dataKey, list =>
        {
            SetDatas(list);//nove podatke za scene
        }, null, 10);
    }
    public void SetDatas(IDictionary<string, int> datas)
    {
        if (contentElements == null)
        {
            return;
        }
        // Also stops when the first row has been destroyed, since Unity's null comparison is true
        // for destroyed objects.
        if(contentElements != null && contentElements.Count > 0 && contentElements[0] == null)
            return;

        
        int numOfPairs =0;
        // Example: 12 entries and 10 rows give numOfPairs 10 and a warning; 3 entries leave rows 4
        // to 10 showing their old text.
        if (datas.Count <= contentElements.Count)
         numOfPairs= datas.Count;
        else
        {
            numOfPairs = contentElements.Count;
            Debug.LogWarning("Leaderboard: Not enough placeholders for passed datas");
        }
        int cnt = 0;
        foreach (var d in datas)
        {
            // cnt is compared before its increment, so index cnt - 1 is the current entry's
            // position; rows follow the dictionary's enumeration order.
            if (cnt++ >= numOfPairs)
                break;
            var content = contentElements[cnt - 1];
            // Each row needs direct children NameText and ScoreText that hold a Text component; if
            // either is missing, the following call throws.
            var NameObject = content.transform.FindChild("NameText");
            var ScoreObject = content.transform.FindChild("ScoreText");
            Text NameText =  NameObject.GetComponentInChildren<Text>();
            Text ScoreText = ScoreObject.GetComponentInChildren<Text>();
            NameText.text = d.Key;
            ScoreText.text = d.Value + "";
        }
    }
    public void SetHoldersElemenents(string holderPrefix)
    {
        // Rows are direct children named childContentNamePrefix plus 1, 2, 3 and so on; the scan
        // stops at the first missing number, so rows 1 to 5 plus 7 give a list of five.
        Transform test = gameObject.transform.FindChild(childContentNamePrefix + 1 );
        if (test == null)
        {
            Debug.LogWarning("Leaderboard bad element prefix");
            return;
        }

        contentElements = new List<GameObject>();
        int counter = 2;
        while (test != null )
        {
            contentElements.Add(test.gameObject);
            test = gameObject.transform.FindChild(childContentNamePrefix + counter++);
        } 
    }
}
