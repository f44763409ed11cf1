/*
 * Unity component that plays one audio, video or image item and shows progress by scaling an Image
 * along x. Assigning VideoPlayer or AudioPlayer also sets MediaType, and Play, Stop and Reset
 * branch on it. Video progress is polled in Update while RefreshProgress is on. MediaEnded fires
 * when a video reaches its end, or when an audio source stops after its time has moved off zero.
 * Replacing the VideoPlayer moves its end and prepare callbacks to the new player.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

namespace XRTwin
{
	public class MediaPlayer : MonoBehaviour
	{
        public enum Media
        {
            AUDIO,
            VIDEO,
            IMAGE ,
        }

		/// <summary>
		/// The most recently assigned player decides this value; IMAGE can only be set from
		/// outside.
		/// </summary>
		public Media MediaType;

        private float m_value = 0f;
        [SerializeField] Image m_progressImage;

        bool RefreshProgress = false;

        VideoPlayer m_videoPlayer;
        AudioSource m_audioPlayer;
        Coroutine m_audioWait;

        public float Duration;

        public event Action MediaEnded;

		public float Progress
		{
			get
			{
				return m_value;
			}
			set
			{
                // The value is clamped first, so 1.2 becomes 1 and -0.3 becomes 0. It then becomes
                // the bar's x scale, with y and z unchanged.
                m_value = Mathf.Clamp01(value);

                m_progressImage.transform.localScale = new Vector3( m_value,
                    m_progressImage.transform.localScale.y,
                    m_progressImage.transform.localScale.z);
            }
		}

		public VideoPlayer VideoPlayer
		{
			set
			{
                MediaType = Media.VIDEO;

                // Unhooks the previous player so it no longer calls back into this component after
                // being replaced.
                if (m_videoPlayer != null )
                {
                    m_videoPlayer.loopPointReached -= OnVideoEnded;
                    m_videoPlayer.prepareCompleted -= OnVideoReady;
                }

                m_videoPlayer = value;

                m_videoPlayer.loopPointReached += OnVideoEnded;
                m_videoPlayer.prepareCompleted += OnVideoReady;
            }
        }

        private void OnEnable()
        {
            if(m_videoPlayer != null )
            {
                // The video is prepared on each enable; OnVideoReady then rewinds it and zeroes
                // the bar.
                m_videoPlayer.Prepare();
            }
        }

		public AudioSource AudioPlayer
		{
			set
			{
                m_audioPlayer = value;
                MediaType = Media.AUDIO;
            }
		}

		void Update()
		{
            if (RefreshProgress && m_videoPlayer != null)
            {
                // Progress is the frame ratio; for example, frame 50 of 200 gives 0.25.
                Progress = m_videoPlayer.frame / (float)m_videoPlayer.frameCount;
            }

        }

		public void Play()
		{
			switch ( MediaType )
			{
				case Media.VIDEO:
				{
                        PlayVideo();
                        // Only the video and image branches turn progress polling on; audio leaves
                        // the bar as it is.
                        OnMediaPlayed();
                    break;
				}
				case Media.AUDIO:
				{
                        PlayAudio();
						break;
				}
                case Media.IMAGE:
                    {
                        //Stay on image
                        OnMediaPlayed();
                        break;
                    }
                default:
					break;
			}
		}

		public void Stop()
		{
            switch (MediaType)
            {
                case Media.VIDEO:
                    {
                        StopVideo();
                        OnMediaStopped();
                        break;
                    }
                case Media.AUDIO:
                    {
                        StopAudio();
                        break;
                    }
                case Media.IMAGE:
                    {
                        OnMediaStopped();
                        break;
                    }

            }
		}


        /// <summary>
        /// Only video has a start position to return to, so the other media types ignore Reset.
        /// </summary>
        public void Reset()
        {
            if (MediaType == Media.VIDEO)
            {
                ResetVideoToStart();
            }
        }

        #region Primitives Actions

        void PlayVideo()
		{
			m_videoPlayer.Play();
        }

		void PlayAudio()
		{
			// Start playing the new track
			m_audioPlayer.Play();

			// Any earlier end watcher is stopped first, so only one coroutine waits on the audio
			// at a time.
			if (m_audioWait != null)
			{
				StopCoroutine(m_audioWait);
			}
			m_audioWait = StartCoroutine(WaitForAudioEnd());
		}

		IEnumerator WaitForAudioEnd()
		{
			// Waits until the source is not playing and its time is not zero.
			yield return new WaitUntil(() => !m_audioPlayer.isPlaying && m_audioPlayer.time != 0f);

			MediaEnded?.Invoke();
		}

		void StopVideo()
		{
			ResetVideoToStart();
        }

		void StopAudio()
		{
			if (m_audioWait != null)
			{
				StopCoroutine(m_audioWait);
				// The handle is cleared, so a later PlayAudio does not try to stop a coroutine
				// that has already ended.
				m_audioWait = null;
			}
			m_audioPlayer.Stop();
		}

		void ResetVideoToStart()
		{
			// Seeks to a fixed frame and pauses, so a still frame is shown, then zeroes the bar.
			m_videoPlayer.frame = 5;
			m_videoPlayer.Pause();

            Progress = 0;
        }

        #endregion

        #region Event

        void OnMediaPlayed()
        {
            ForceRefreshProgress(true);
        }

        void OnMediaStopped()
        {
            ForceRefreshProgress(false);
        }

        void OnVideoEnded(VideoPlayer p_source)
        {
            // Listeners are told first, then progress polling stops, leaving the bar at its last
            // value.
            MediaEnded?.Invoke();
            ForceRefreshProgress( false );
        }

        void OnVideoReady(VideoPlayer p_source)
		{
            ResetVideoToStart();
        }

        void ForceRefreshProgress(bool p_force)
        {
            RefreshProgress = p_force;
        }

        #endregion
    }
}
