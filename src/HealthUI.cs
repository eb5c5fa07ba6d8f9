/*
 * Shows the player's health, rounded down, in a text field and eases its colour each frame. Above
 * m_normalValue it heads to the normal colour, below m_lowValue to m_lowColor, and in between to a
 * blend of the two.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthUI : MonoBehaviour {
		public bl_PlayerDamageManager playerHealth;
		[SerializeField]
		private Text _healthTxt;
		public Color m_normalColor = Color.green;
		public Color m_lowColor =  Color.red;
		public float m_normalValue = 80;
		public float m_lowValue = 5;
		private Color m_color = new Color(0,0,0,0);
 
		void Awake(){
				// The inspector's normal colour is replaced by the text's starting colour; m_color
				// begins transparent, so the text fades in.
				m_normalColor = _healthTxt.color;
		}

		void Update(){

			if(playerHealth != null)
			{
			if(playerHealth.health > m_normalValue)
			{
				m_color = Color.Lerp(m_color,m_normalColor,Time.deltaTime * 8);
			}
			else if(playerHealth.health < m_lowValue)
			{
				m_color = Color.Lerp(m_color,m_lowColor,Time.deltaTime * 8);
			}else{
				// With the defaults 5 and 80, health 42.5 gives (42.5-5)/75 = 0.5, a half-and-half
				// blend.
				Color nc = Color.Lerp(m_lowColor,m_normalColor,(playerHealth.health - m_lowValue) / (m_normalValue - m_lowValue));
				m_color = Color.Lerp(m_color,nc,Time.deltaTime * 8);
			}


			if(_healthTxt != null){
				_healthTxt.text = Mathf.FloorToInt(playerHealth.health).ToString();
				_healthTxt.color = m_color;
			}
			}
		}


}
