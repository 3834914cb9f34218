using BirdGame.Core;

namespace BirdGame.UI;

/// <summary>
/// Simple pager handling logic that allows holding the paging keys
/// to quickly scroll through pages
/// </summary>
public class QuickPager
{
    int _heldPageDirection;
    float _heldPageDuration = 0.0f;
    System.Action? _nextPage;
    System.Action? _previousPage;
    
    public void SetCallbacks(System.Action previousPage, System.Action nextPage)
    {
        _previousPage = previousPage;
        _nextPage = nextPage;
    }

    public void Update(float dt)
    {
        if(_heldPageDirection != 0)
            _heldPageDuration += dt;
        
        // Page repeatedly every 0.1 seconds once the page button has been held for half a second
        if (_heldPageDuration > 0.5f)
        {
            // Resetting to 0.4 instead of 0 leaves 0.1 s until the next page, so pages turn first
            // at 0.5 s held, then at 0.6 s, 0.7 s and so on.
            _heldPageDuration = 0.4f;
            if (_heldPageDirection > 0)
                _nextPage?.Invoke();
            else 
                _previousPage?.Invoke();
        }
    }

    public void SetHoldingDirection(int direction)
    {
        // Any change of direction, including 0 for release, restarts the half-second delay.
        _heldPageDirection = direction;
        _heldPageDuration = 0.0f;
    }
}
