using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JallaFen.UI {
    /// <summary>
    /// Simple <b><see cref="Panel"/></b> class that uses <b>Animator</b> parameter/states to open/close.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class AnimatedPanel : Panel {

        // The name of the open state.
        protected const string STATE_OPENED = "OPEN";

        // The name of the closed state. This state is used to determine when a panel can be hidden.
        protected const string STATE_CLOSED = "CLOSE";

        // This is the name of the animator parameter for the closing/opening of the window
        protected const string PARAM_OPEN = "open";


        /// <inheritdoc/>
        public override bool isOpen
        {
            get
            {
                if ( _animator != null ) {
                    // With an animator, open means the object is active and the open parameter is
                    // set; an active panel mid-close reads as closed.
                    return gameObject.activeInHierarchy && _animator.GetBool( _openParamID );
                } else {
                    return gameObject.activeInHierarchy;
                }
            }
        }


        /// <inheritdoc/>
        protected override void Awake() {
            base.Awake();
            _openParamID = Animator.StringToHash( PARAM_OPEN );
            _animator = GetComponent<Animator>();
        }


        /// <inheritdoc/>
        public override void Open() {
            // Activation must come before setting the parameter, since the animator only runs on
            // an active object.
            if ( !isOpen ) {
                gameObject.SetActive( true );
                if ( _animator != null)
                    _animator.SetBool( _openParamID, true );
            }
        }

        /// <inheritdoc/>
        public override void Close() {
            if ( isOpen ) {
                if ( _animator != null)
                    _animator.SetBool( _openParamID, false );
                StartCoroutine( CloseRoutine() );
            }
        }

        // coroutine for closing the panel
        private IEnumerator CloseRoutine() {
            // Closing ends early if the open parameter is set again while waiting, so a reopen
            // during the close animation keeps the panel active.
            bool wantToClose = true;
            if ( _animator != null) {
                bool closedStateReached = false;

                while ( !closedStateReached && wantToClose ) {
                    // The state is read only outside transitions, so the panel is deactivated once
                    // the CLOSE state is fully reached, not mid-blend.
                    if ( !_animator.IsInTransition( 0 ) )
                        closedStateReached = _animator.GetCurrentAnimatorStateInfo( 0 ).IsName( STATE_CLOSED );

                    wantToClose = !_animator.GetBool( _openParamID );

                    yield return null;
                }
            }

            if ( wantToClose )
                gameObject.SetActive( false );
        }

        int _openParamID;
        Animator _animator;
    }
}
