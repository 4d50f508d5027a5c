// Stand-in for the FMOD Studio API (namespace FMOD.Studio): no sound is made; event instances keep
// their parameters, 3D attributes and playing state, buses keep volume and mute; not the real library.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT = 0,
        IMMEDIATE = 1,
        // Spelling some callers use for ALLOWFADEOUT.
        ALLOW_FADEOUT = ALLOWFADEOUT
    }

    public enum PLAYBACK_STATE
    {
        PLAYING = 0,
        SUSTAINING = 1,
        STOPPED = 2,
        STARTING = 3,
        STOPPING = 4
    }

    // A handle, as in FMOD; copies of it refer to the same instance.
    public struct EventInstance
    {
        private static int nextHandle;

        private readonly State state;

        private EventInstance(State state)
        {
            this.state = state;
        }

        internal static EventInstance Create()
        {
            return new EventInstance(new State(++nextHandle));
        }

        public bool isValid()
        {
            return state != null && !state.released;
        }

        public RESULT start()
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.playbackState = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        // Fades are not simulated: the instance is stopped at once either way.
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.playbackState = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE playbackState)
        {
            playbackState = isValid() ? state.playbackState : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterValue(string name, out float value, out float finalvalue)
        {
            value = 0f;
            if (!isValid())
            {
                finalvalue = 0f;
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.parameters.TryGetValue(name, out value);
            finalvalue = value;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.attributes = attributes;
            return RESULT.OK;
        }

        public override int GetHashCode()
        {
            return state != null ? state.handle : 0;
        }

        private sealed class State
        {
            public readonly int handle;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
            public PLAYBACK_STATE playbackState = PLAYBACK_STATE.STOPPED;
            public ATTRIBUTES_3D attributes;
            public bool released;

            public State(int handle)
            {
                this.handle = handle;
            }
        }
    }

    // A handle, as in FMOD; every handle for one path shares the same volume and mute.
    public struct Bus
    {
        private readonly State state;

        private Bus(State state)
        {
            this.state = state;
        }

        internal static Bus Create()
        {
            return new Bus(new State());
        }

        public bool isValid()
        {
            return state != null;
        }

        public RESULT setVolume(float volume)
        {
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.volume = volume;
            return RESULT.OK;
        }

        // finalvolume is what is heard: 0 while muted.
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            if (state == null)
            {
                volume = 0f;
                finalvolume = 0f;
                return RESULT.ERR_INVALID_HANDLE;
            }
            volume = state.volume;
            finalvolume = state.mute ? 0f : state.volume;
            return RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.mute = mute;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            mute = state != null && state.mute;
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // The mixer routing lives in the Studio banks, which are not here, so no instance is
        // known to play through a bus.
        public RESULT stopAllEvents(STOP_MODE stopMode)
        {
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        private sealed class State
        {
            public float volume = 1f;
            public bool mute;
        }
    }
}
