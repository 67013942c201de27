namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    //Representa o tipo do dispositivo ao emitir o sinal JPEG
    public enum FluxDeviceType : int
    {
        /// <summary>
        /// Values 0 to 3 are not defined. This enum differs from Data.Flux.FluxDeviceType, where 0
        /// and 1 mean zone and detector.
        /// </summary>
        Detector = 4,               //Reporta uma imagem do detetor 
        Zone = 5,                   //Reporta uma imagem da zona
        /// <summary>
        /// Generic alarms are reported against the TMS server rather than against a single
        /// detector.
        /// </summary>
        TmsServer = 6,              //Reporta uma imagem do servidor tms e alarmes genéricos são enviados aqui, imagens video based incident versus TMS server.
        VideoStorageServer = 7,
        /// <summary>
        /// Alarms tied to a detector use this type, not Detector.
        /// </summary>
        CommunicationDetector = 8,  //Alarmes associados ao detetor
        StreamingServer = 9,
        DatabaseServer = 10,
        Scenario = 11,              //Scenas
        DetectorGroup = 12,
        NvrServer = 13,             //Novo no V5.7 (Network Video Recorder)
        PluginSource = 14,
    }
}
