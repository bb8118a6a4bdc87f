using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JallaFen.UI {
    [AddComponentMenu("JallaFen/UI/Auto Type Text")]
    [RequireComponent(typeof(Text))]
	public class AutoTypeText : MonoBehaviour {

		/// <summary>
		/// If true, this component will automatically start typing the Text component's text value on OnEnable.
		/// </summary>
        [Tooltip("If true, this component will automatically start typing the Text component's text value on OnEnable()é")]
		[SerializeField] bool _playOnEnable = true;

		/// <summary>
		/// Time delay between each character being typed.
		/// </summary>
		[Tooltip("Time delay between each character being typed.")]
		[SerializeField] float _timeBetweenCharacters = 0.01f;

		/// <summary>
		/// Whether to restart the typing of the message after it's completed.
		/// </summary>
		[Tooltip("Whether to restart the typing of the message after it's completed.")]
		[SerializeField] bool _loop = false;

		/// <summary>
		/// Amount of time to wait after finishing typing before starting over if loop is enabled.
		/// </summary>
		[Tooltip("Amount of time to wait after finishing typing before starting over if loop is enabled.")]
		[SerializeField] float _timeBetweenLoops = 1f;



		/// <summary>
		/// Sets or gets whether to play typing on OnEnable.
		/// </summary>
		public bool PlayOnEnable {
			get { return _playOnEnable; } 
			set { _playOnEnable = value; }
		}


		/// <summary>
		/// Sets or gets the delay between each typed character
		/// </summary>
		public float TimeBetweenCharacters {
			get { return _timeBetweenCharacters; }
			set { _timeBetweenCharacters = value; }
		}


		/// <summary>
		/// Sets or gets whether to restart the typing process when it's completed.
		/// </summary>
		public bool Loop {
			get { return _loop; }
			set { _loop = value; }
		}

		/// <summary>
		/// Sets or gets the duration to wait between  each loop.
		/// </summary>
		public float TimeBetweenLoops {
			get { return _timeBetweenLoops; }
			set { _timeBetweenLoops = value; }
		}



        Text _textComponent;
		char[] _characters;
		Coroutine _coroutine;

	

		void Awake() {  
			_textComponent = GetComponent<Text>();
		}
        
            
        /// <summary>
        /// Start typing the text if <b>PlayOnEnable</b> is set to true.
        /// </summary>
        void OnEnable() {
			// start typing text on component activation...only if the play on enable variable is true.
			if (_playOnEnable)
				TypeTextComponentValue();
		}


        /// <summary>
        /// Types the UI Text component's text value using the typing effect. 
        /// <para>
        /// This method uses the Text value property instead of the string provided in the argument because the text value may be altered after this Component instance occurs in Awake() for example by localization.
        /// </para>
        /// </summary>
        public void TypeTextComponentValue() {
			// The text is read at call time, so changes made after Awake, such as localisation,
			// are typed.
			Play( _textComponent.text );
		}


        /// <summary>
        /// Types the given message to the UI Text component by progressively adding each character.
        /// </summary>
        /// <param name="message">The string to use for the typing effect.</param>
		public void Play(string message) {
			// A null message throws here; an empty one stores nothing to type and Play does
			// nothing.
			_characters = message.ToCharArray();
			Play();
		}

        /// <summary>
        /// Starts a routine that types the stored message in the UI Text component, progressively adding characters to the UI Text content-value.
        /// <para>
        /// If you need to change the text before starting the typing effect, use the variant <b><see cref="Play(string)"/></b>. instead
        /// </para>
        /// </summary>
		public void Play() {
			// Coroutines cannot start on an inactive object, so Play is ignored while inactive; a
			// running typing is restarted, never doubled.
			if (this.gameObject.activeInHierarchy && _characters != null && _characters.Length > 0) {
				if (_coroutine != null)
					StopCoroutine(_coroutine);
				
				_coroutine = StartCoroutine(TypeText());
			}
		}


		// Routine that does all the typing. this coroutine handles looping as well
		IEnumerator TypeText() {
			do {
				if (_textComponent == null)
					break;

				float time =  0f;
				// The text is cleared on each pass, so a loop types the message again from empty.
				_textComponent.text = "";

				for (int i = 0; i < _characters.Length; i++) {
					while (time < _timeBetweenCharacters) {
						yield return null;
						time += Time.deltaTime;
					}

					_textComponent.text += _characters[i];
					// Overshoot carries over, so with 0.01 between characters a 0.025 frame types
					// two characters across consecutive waits without losing time.
					time -= _timeBetweenCharacters;
				}

				time = 0f;
				// The loop pause also runs after the last pass when looping is off, so the
				// coroutine ends that much later.
				while (time < _timeBetweenLoops) {
					yield return null;
					time += Time.deltaTime;
				}
			} while (_loop);
		}
	}
}
