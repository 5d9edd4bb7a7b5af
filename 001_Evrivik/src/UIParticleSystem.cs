/*
 * Mirrors a ParticleSystem's live particles as UI Images in every LateUpdate, so the particles
 * draw inside a UI canvas. Images are created as children on demand and pooled. Each live
 * particle's size, rotation, position and color are copied to one image, and images beyond the
 * current count are disabled rather than destroyed. Optionally the emitter shape is sized from the
 * RectTransform. On the first LateUpdate, if the system is playing and resizing is on, it is
 * fast-forwarded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ParticleSystem))]
public class UIParticleSystem : MonoBehaviour
{
    public Sprite sprite;
    public Material material;
    public bool resizeShapeFromRect;
    
    RectTransform rect;
    List<Image> images = new List<Image>();
    List<RectTransform> rects = new List<RectTransform>();
    new ParticleSystem particleSystem;
    ParticleSystem.Particle[] particles;
    
    bool first = true;
    
    void LateUpdate ()
    {
        // Initialization
        if (rect == null)
        {
            rect = GetComponent<RectTransform>();
        }
        if (particleSystem == null)
        {
            particleSystem = GetComponent<ParticleSystem>();
        }
        
        // The buffer only grows; it is reallocated when maxParticles rises above its length.
        if (particles == null || particles.Length < particleSystem.main.maxParticles)
        {
            particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
        }
        
        int i = 0;
        if (particleSystem.isPlaying)
        {
            if(rect != null && resizeShapeFromRect)
            {
                var shape = particleSystem.shape;
                // The shape spans 65% of the rect's scaled size: a 200x100 rect at scale 1 gives
                // 130 by 65.
                shape.scale = new Vector3(rect.GetWidth() * rect.localScale.x * 0.65f, rect.GetHeight() * rect.localScale.y * 0.65f, 0.0f);
                if (first)
                {
                    // Advances the simulation ten seconds so particles already fill the area on
                    // the first frame; Play then resumes playback, since Simulate leaves the
                    // system paused.
                    particleSystem.Simulate(10.0f);
                    particleSystem.Play();
                }
            }

            int n = particleSystem.GetParticles(particles);
            for (; i < n; ++i)
            {

                if (images.Count <= i)
                {
                    // creating images if there are not enough created
                    GameObject go = new GameObject();
                    Image im = go.AddComponent<Image>();
                    im.sprite = sprite;
                    im.material = material;
                    im.raycastTarget = false;
                    RectTransform r = go.GetComponent<RectTransform>();
                    r.SetParent(transform);
                    images.Add(im);
                    rects.Add(r);
                }

				rects[i].localScale = particles[i].GetCurrentSize3D(particleSystem);
				rects[i].localRotation = Quaternion.Euler(particles[i].rotation3D);
					
                // World-space particle positions are converted into this transform's local space.
                if (particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
                {
                    rects[i].localPosition = particles[i].position;
                }
                else
                {
                    rects[i].localPosition = transform.InverseTransformPoint(particles[i].position);
                }


				images[i].color = particles[i].GetCurrentColor(particleSystem);
                images[i].enabled = true;
            }

        }

        // deactivating not needed particles
        for (; i < images.Count; ++i)
        {
            // When the system is not playing, i stays 0, so every pooled image is hidden.
            images[i].enabled = false;
        }
        
        first = false;
    }
}
