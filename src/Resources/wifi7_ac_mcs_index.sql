-- One spatial stream data rates (Mbps) for 802.11be ('be' rows, 0.8 us guard interval; the MCS index is in
-- vht_index). Up to 160 MHz, EHT MCS 0-11 have the same rates as the 'ax' rows and share their key, so only
-- MCS 12-13 are listed there; 320 MHz lists MCS 0-13.
insert into mcs_index_mapping (Streams, Rate, sgi_enabled, width, ht_index, vht_index, he_index, mode) values
(1, 154.9, 'true', 20, -1, 12, -1, 'be'),
(1, 172.1, 'true', 20, -1, 13, -1, 'be'),
(1, 309.7, 'true', 40, -1, 12, -1, 'be'),
(1, 344.1, 'true', 40, -1, 13, -1, 'be'),
(1, 648.5, 'true', 80, -1, 12, -1, 'be'),
(1, 720.6, 'true', 80, -1, 13, -1, 'be'),
(1, 1297.1, 'true', 160, -1, 12, -1, 'be'),
(1, 1441.2, 'true', 160, -1, 13, -1, 'be'),
(1, 144.1, 'true', 320, -1, 0, -1, 'be'),
(1, 288.2, 'true', 320, -1, 1, -1, 'be'),
(1, 432.4, 'true', 320, -1, 2, -1, 'be'),
(1, 576.5, 'true', 320, -1, 3, -1, 'be'),
(1, 864.7, 'true', 320, -1, 4, -1, 'be'),
(1, 1152.9, 'true', 320, -1, 5, -1, 'be'),
(1, 1297.1, 'true', 320, -1, 6, -1, 'be'),
(1, 1441.2, 'true', 320, -1, 7, -1, 'be'),
(1, 1729.4, 'true', 320, -1, 8, -1, 'be'),
(1, 1921.6, 'true', 320, -1, 9, -1, 'be'),
(1, 2161.8, 'true', 320, -1, 10, -1, 'be'),
(1, 2402, 'true', 320, -1, 11, -1, 'be'),
(1, 2594.1, 'true', 320, -1, 12, -1, 'be'),
(1, 2882.4, 'true', 320, -1, 13, -1, 'be');
