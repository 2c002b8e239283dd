using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class HudTests : DeliveryTest
{
    [Fact]
    public void HudBurnsFuelByDistanceKeepsTheCabWarmAndDrainsEnergyOutInTheCold()
    {
        World();
        EngineLoop.Step(70);
        float fuel = hud.fuel, energy = hud.energy;
        Vector3 start = car.transform.position;

        // Full throttle for 5 s: 14 / 10000 per metre at the curve's 1.
        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(300);
        InputHost.Release("<Keyboard>/w");
        float metres = Vector3.Distance(start, car.transform.position);
        Assert.InRange(metres, 40, 100);
        Assert.Equal(0.0014f * metres, fuel - hud.fuel, 0.01f);
        // In the cab the heater keeps the temperature up, and energy drains by the second.
        Assert.Equal(100f, hud.temperature);
        Assert.Equal(energy - 5, hud.energy, 0.1f);

        // On foot in the cold: 1 degree a second lost, energy spent on warmth, frost grows.
        car.GuyActive = true;
        Time.timeScale = 10;
        EngineLoop.Step(60);
        Assert.Equal(90f, hud.temperature, 0.1f);
        Assert.Equal(energy - 15, hud.energy, 0.1f);
        Assert.Equal(0.1f, hud.GetComponent<FrostEffect>().intensity, 0.01f);

        // A heat source warms by 0.1 a second, and no energy goes on warmth meanwhile.
        hud.increaseWarming(30);
        EngineLoop.Step(60);
        Assert.Equal(91f, hud.temperature, 0.1f);
        Assert.Equal(energy - 15, hud.energy, 0.1f);
        Assert.Equal(20f, hud.warmingEffect, 0.1f);

        // The bars run out: under one of the four bars is low energy.
        Assert.False(hud.LowEnergy());
        hud.energy = 170;
        Assert.True(hud.LowEnergy());
    }
}

public class HudSaveTests : DeliveryTest
{
    [Fact]
    public void HudPaysAndSavesItsStatsWhenTheSceneEndsAndALoadRestoresThemAtTheCheckpoint()
    {
        SaveSlot();
        UnityEngine.SceneManagement.SceneManager.RegisterScene(1, "Town", () => World());
        UnityEngine.SceneManagement.SceneManager.LoadNow(1);
        EngineLoop.Step(70);
        Assert.InRange(hud.fuel, 33.99f, 34f);

        hud.ReceivePayment(20);
        hud.CashPay(5, car.transform.position + car.transform.forward * 10);
        Assert.Equal(hud.paySFX, hud.audioSource.lastOneShot);
        hud.CashEarn(2.5f, car.transform.position + car.transform.forward * 10);
        EngineLoop.Step(5);
        Assert.True(hud.results.paying);
        EngineLoop.Step(240);
        Assert.False(hud.results.paying);
        Assert.Equal(17.5f, hud.money);
        Assert.Equal(17.5f, hud.moneyVisual);

        // Parked near N, then loaded from the title menu.
        car.transform.position = car.rb.position = new Vector3(0, 0.45f, 58);
        EngineLoop.Step(2);
        float fuel = hud.fuel;
        sSaveSystem.SetBool("deliveryLoadedFromMenu", true);
        UnityEngine.SceneManagement.SceneManager.LoadNow(1);
        EngineLoop.Step(3);

        Assert.Equal(17.5f, hud.money);
        Assert.Equal(fuel, hud.fuel, 0.001f);
        Assert.Equal(60f, car.transform.position.z, 0.5f);
        Assert.False(sSaveSystem.GetBool("deliveryLoadedFromMenu", false));
    }

    [Fact]
    public void HudDipsToBlackAndChimesAtSpeed()
    {
        SaveSlot();
        sSaveSystem.SetInt("SpeedChime", 1);
        World(h => h.speedChime = AudioClip.Create("chime", 100, 1, 44100, false));
        EngineLoop.Step(70);

        hud.DipToBlack(1);
        EngineLoop.Step(12);
        Assert.Equal(Color.black, hud.backdrop.color);
        EngineLoop.Step(66);
        Assert.Equal(Color.clear, hud.backdrop.color);

        Assert.Null(hud.audioSource.lastOneShot);
        // 30 m/s is 108 km/h.
        car.ResetFreeze();
        car.rb.linearVelocity = new Vector3(0, 0, 30);
        EngineLoop.Step();
        Assert.Equal(hud.speedChime, hud.audioSource.lastOneShot);
    }
}
