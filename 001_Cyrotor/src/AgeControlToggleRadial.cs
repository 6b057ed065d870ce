/*
 * Toggle whose hit area is narrowed to the ring sector drawn by ReferenceSector. A point inside
 * the base bounds counts only if its normalised radius and angle fall within the sector's limits.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class AgeControlToggleRadial : AgeControlToggle {

    [SerializeField] 
    private AgePrimitiveSector referenceSector;

    public AgePrimitiveSector ReferenceSector {
        get {
            return this.referenceSector;
        }
        set {
            if (this.referenceSector != value) {
                this.referenceSector = value;
            }
        }
    }

    public override bool Contains(Vector2 localCursorPos) {
		if (base.Contains(localCursorPos)) {
            if (ReferenceSector != null) {
                // Moves the origin to the sector's centre and divides by the half-sizes, so the
                // sector's ellipse becomes a unit circle and radius 1 is its outer edge.
                localCursorPos.x -= this.AgeTransform.X + ReferenceSector.AgeTransform.X + 0.5f * ReferenceSector.AgeTransform.Width;
                localCursorPos.y -= this.AgeTransform.Y + ReferenceSector.AgeTransform.Y + 0.5f * ReferenceSector.AgeTransform.Height;
                localCursorPos.x /= ReferenceSector.AgeTransform.Width / 2;
                localCursorPos.y /= ReferenceSector.AgeTransform.Height / 2;
                float radius = Mathf.Sqrt(localCursorPos.x * localCursorPos.x + localCursorPos.y * localCursorPos.y);
                if (radius >= ReferenceSector.MinRadius && radius <= ReferenceSector.MaxRadius) {                   
                    // Acos gives the angle from the negative y direction in 0..180 degrees; the
                    // sign of x extends it to -180..180.
                    float angle = Mathf.Acos(-localCursorPos.y / radius);
                    if (localCursorPos.x < 0) {
                        angle = -angle;
                    }
                    // Counter-clockwise sectors are drawn mirrored, so mirror the cursor angle to match.
                    if (!ReferenceSector.ClockWise) {
                        angle = -angle;
                    }

                    angle *= Mathf.Rad2Deg;
                    if (angle >= ReferenceSector.MinAngle && angle <= ReferenceSector.MaxAngle) {
                        return true;
                    }

                    // Sector is cut before angleMin mode 360
                    if (angle < 0) {
                        angle += 360;
                        if (angle >= ReferenceSector.MinAngle && angle <= ReferenceSector.MaxAngle) {
                            return true;
                        }
                    }
                    return false;
                } else {
                    return false;
                }
            } else {
                // Without a reference sector, the hit test falls back to the transform's
                // rectangle.
                return this.AgeTransform.Position.Contains(localCursorPos);
            } 
        } else {
            return false;
        }
    }
}
