/// <summary>
/// Each frame, once both exist, copies PlayerInfo's username into _nameTxt.
/// </summary>
public class PlayerNameUI : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text _nameTxt;

	private void Update()
	{
		if (_nameTxt != null && PlayerInfo.Instance != null)
		{
			_nameTxt.text = PlayerInfo.Instance.username;
		}
	}
}
