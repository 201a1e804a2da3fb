/*
 * Estimates how much geometry blocks the path between this emitter and the listener, and uses that
 * estimate to filter and attenuate the audio passing through this object. The listener's
 * RegisterOcclusion calls Initialize, which stores the settings, derives filter constants from the
 * output sample rate and prefills a ring buffer of ray results. LateUpdate then runs
 * CalculateOcclusion _updateRate times per frame. Each run records one hit or miss, updates a
 * running hit fraction, eases OccLvl and Vol toward it, and recomputes high-shelf biquad
 * coefficients. OnAudioFilterRead applies those coefficients on the audio thread.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Caldavo {
    [DisallowMultipleComponent]
    public class MOcclusion : MonoBehaviour {

        /// <summary>
        /// Static, so it is shared by every instance; each Initialize overwrites it.
        /// </summary>
        private static MListener _playerHead;

        private LayerMask _layer;

        private bool _initialized = false;
        /// <summary>
        /// Ring buffer of the last _size blocked-or-clear ray results.
        /// </summary>
        private BitArray _collideInfo;
        private int _countLast;
        /// <summary>
        /// Slot most recently written; starting at -1 makes the first write land in slot 0.
        /// </summary>
        private int _countNew = -1;
        internal float Vol { get; set; }
        private int _size;
        private int _updateRate;
        private float _radius;
        private float _avg;
        private float _total;
        private float _volumeFactor;
        /// <summary>
        /// Per-channel filter history: the previous two inputs (zb) and the previous two outputs
        /// (za).
        /// </summary>
        private struct DelayedSamples {
            public double za1;
            public double za2;
            public double zb1;
            public double zb2;
        }
        private const float _threshold = 0.4f;
        internal float OccLvl { get; private set; }
        private const float _lerpSpeed = 2f;

        double _gain;


        /*-------------------- Filter Parameters --------------------*/
        double _b1;
        double _b2;
        double _a1;
        double _a2;


        /// <summary>
        /// Shelf Q and corner frequency in Hz for the high-shelf filter.
        /// </summary>
        double _q = 0.6;
        double _frequency = 250;

        double _w0;
        double _alpha;
        /// <summary>
        /// With a0 = b0 = 1 and the other coefficients at 0, audio passes through unchanged until
        /// CalculateOcclusion first sets the coefficients.
        /// </summary>
        double _a0 = 1;
        double _b0 = 1;
        double _sampleRate;
        double _cosW0;

        DelayedSamples[] _delayedSamples;
        private void LateUpdate() {
            if (_initialized == false) return;

            // Several samples per frame make the average and the easing respond faster.
            for (int i = 0; i < _updateRate; i++) {
                CalculateOcclusion();
            }


        }
        
        /// <summary>
        /// Use this method to initialize the occlusion to start the simulation on
        /// </summary>
        /// <param name="head">The emitter listener head</param>
        /// <param name="layer">The occlusion layer</param>
        /// <param name="radius">The occlusion radius for the emitter, keep low (1-3) for best result</param>
        /// <param name="affectVol">From 0 - 1 how much should the emitter be lowered in volume when occluded</param>
        /// <param name="detectionSize">Length of avg detection - good values are 100-200</param>
        /// <param name="updateRate">How many detection updates per frame, 1-3 is good</param>
        public void Initialize (MListener head, LayerMask layer, float radius = 2, float affectVol = 0, int detectionSize = 100, int updateRate = 3) {
            // A second call only logs an error and keeps the first settings.
            if (_initialized) {
                Debug.LogError("The occlusion is already initialized!");
                return;
            }
            _playerHead = head;
            _layer = layer;
            _size = detectionSize;
            _radius = radius;
            _updateRate = updateRate;
            _volumeFactor = MMath.Clamp01LogError(affectVol);


            _collideInfo = new BitArray(_size);

            /*-------------------- Filter Calc --------------------*/
            _sampleRate = AudioSettings.outputSampleRate;
            // At 48000 Hz, w0 = 2π·250/48000 ≈ 0.0327 rad, and alpha ≈ 0.0327/1.2 ≈ 0.0273.
            _w0 = 2 * Math.PI * (_frequency / _sampleRate);
            _cosW0 = Math.Cos(_w0);
            _alpha = Math.Sin(_w0) / (2 * _q);
            Vol = 1;
            // Fills the whole buffer with real samples before LateUpdate starts sampling.
            for (int i = 0; i < _size; i++) {
                CalculateOcclusion();
            }

            _initialized = true;
        }

        private void CalculateOcclusion () {
            Vector3 rayEmitterEdge;

            Vector3 diffPosition = MListener.Position - transform.position;

            Vector3 nudgedPosition;

            float maxDist = diffPosition.magnitude;

            // Offsets the listener position by RandomPoint scaled to a fifth of the distance, so
            // an emitter 10 m away probes points up to 2 m from the listener. RandomPoint lies in
            // front of the listener's attenuation transform.
            nudgedPosition = _playerHead.RandomPoint * maxDist / 5 + MListener.Position;

            // Random start point within _radius of the emitter.
            rayEmitterEdge = transform.position + UnityEngine.Random.insideUnitSphere * _radius;

            Vector3 diffEmit = nudgedPosition - rayEmitterEdge;
            Vector3 diffEmit2 = nudgedPosition - MListener.Position;

            // There are three rays: the direct emitter-to-listener ray, emitter edge to probe
            // point, and probe point to listener.
            Ray rayOccluded = new Ray(transform.position, diffPosition);
            Ray rayEmitter = new Ray(rayEmitterEdge, diffEmit);
            Ray rayEmitter2 = new Ray(nudgedPosition, diffEmit2);

            _countNew++;

            if (_countNew > _size - 1)
                _countNew = 0;


            // With _size 100, _countNew cycles 0..99 and _countLast is the following slot,
            // wrapping to 0 when _countNew is 99.
            _countLast = _countNew > (_size - 2) ? 0 : _countNew + 1;

            // The sample counts as blocked if either leg of the probe path hits the occlusion
            // layer; trigger colliders count too.
            if (Physics.Raycast(rayEmitter, diffEmit.magnitude, _layer, QueryTriggerInteraction.Collide) ||
                Physics.Raycast(rayEmitter2, diffEmit2.magnitude, _layer, QueryTriggerInteraction.Collide)){
                    _collideInfo[_countNew] = true;
            }
            else {
                _collideInfo[_countNew] = false;
            }
            
            // Running count: adds the new sample and subtracts the slot that the next run will
            // overwrite.
            _total += Convert.ToInt32(_collideInfo[_countNew]);
            _total -= Convert.ToInt32(_collideInfo[_countLast]);

            _avg = Mathf.Clamp01(_total / _size);


            // The direct ray pulls the average to the 0.4 threshold. If it is blocked while the
            // average is 0.25, the average is raised to 0.4. If it is clear while the average is
            // 0.6, the average is lowered to 0.4.
            if ((Physics.Raycast(rayOccluded, diffPosition.magnitude, _layer, QueryTriggerInteraction.Collide) && _avg < _threshold) ||
                (!Physics.Raycast(rayOccluded, diffPosition.magnitude, _layer, QueryTriggerInteraction.Collide) && _avg > _threshold)){
                _avg = _threshold;
            }

            // Eases toward _avg by a fraction of 2 × smoothDeltaTime on each call.
            OccLvl = Mathf.Lerp(OccLvl, _avg, _lerpSpeed * Time.smoothDeltaTime);

            // A factor of 0 leaves the volume at 1. A factor of 1 eases it toward 1 − avg. Other
            // factors scale the attenuation: an eased value of 0.6 with factor 0.5 gives 1 −
            // 0.4·0.5 = 0.8.
            if (_volumeFactor == 0)
                Vol = 1;
            else if (_volumeFactor == 1)
                Vol = Mathf.Lerp(Vol, 1 - _avg, _lerpSpeed * Time.smoothDeltaTime);
            else
                Vol = 1 - ((1 - Mathf.Lerp(Vol, 1 - _avg, _lerpSpeed * Time.smoothDeltaTime)) * _volumeFactor);



            /*-------------------- Filter Calc --------------------*/
            _gain = -25 * OccLvl;
            // The gain runs from 0 dB (OccLvl 0) to −25 dB (OccLvl 1). At OccLvl 0.4 the gain is
            // −10 dB, so A = 10^−0.25 ≈ 0.562.
            double A = Math.Pow(10, (_gain / 40));
            double b = Math.Sqrt(A) * _alpha;

            // High-shelf biquad coefficients, cutting frequencies above the 250 Hz corner by the
            // gain.
            _b0 = A * ((A + 1) + (A - 1) * _cosW0 + 2 * b);
            _b1 = (-2 * A * ((A - 1) + (A + 1) * _cosW0));
            _b2 = A * ((A + 1) + (A - 1) * _cosW0 - 2 * b);
            _a0 = (A + 1) - (A - 1) * _cosW0 + 2 * b;
            _a1 = 2 * ((A - 1) - (A + 1) * _cosW0);
            _a2 = (A + 1) - (A - 1) * _cosW0 - 2 * b;
        }


        /// <summary>
        /// Runs on the audio thread with interleaved samples, so i % channels gives each sample's
        /// channel.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels) {
            if (_delayedSamples == null) {
                // The history array is sized from the channel count of the first call.
                _delayedSamples = new DelayedSamples[channels];
            }

            for (int i = 0; i < data.Length; i++) {
                int channel = i % channels;
                // Channels beyond that first count pass through unfiltered.
                if (channel < _delayedSamples.Length) {
                    DelayedSamples cz = _delayedSamples[channel];
                    double xn = data[i];

                    // Direct-form biquad difference equation, normalised by a0.
                    double yn = (xn * _b0 + cz.zb1 * _b1 + cz.zb2 * _b2 - cz.za1 * _a1 - cz.za2 * _a2) / (_a0);
                    // The occlusion volume is applied after filtering.
                    data[i] = (float)yn * Vol;

                    _delayedSamples[channel].zb2 = cz.zb1;
                    _delayedSamples[channel].zb1 = xn;
                    _delayedSamples[channel].za2 = cz.za1;
                    _delayedSamples[channel].za1 = yn;
                }
            }

        }
        private void OnDestroy() {
            // Removes this emitter from the listener's occlusion set.
            if (_playerHead != null)
                _playerHead.UnRegisterOcclusion(this);
        }
    }
}
