// OutputBase lives in OutputProviders (where Supplemental aliases it); TransportProvider in
// TransportProviders. The engine files name both without a using.
global using Bratalin.Validator.OutputProviders;
global using TransportProvider = Bratalin.Validator.TransportProviders.TransportProvider;
