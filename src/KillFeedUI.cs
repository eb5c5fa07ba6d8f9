/*
 * Adds a kill feed line from _linePrefab, filled from the feed and placed first under
 * _contentPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillFeedUI : FeedUI {

    public void AddLine(KillFeed feed)
    {
        GameObject go = Instantiate<GameObject>(_linePrefab);
        go.GetComponent<bl_KillFeedUI>().Init(feed);
				go.transform.SetParent(_contentPanel,false);
				go.transform.SetAsFirstSibling();
    }
}
